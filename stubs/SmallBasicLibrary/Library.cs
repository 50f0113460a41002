// A replacement for the rest of the Small Basic library that the game calls: Math, Program,
// Mouse, Sound and the start of a program. There is no sound device here, so the sounds are the
// system's own.
using System.Media;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.SmallBasic.Library
{
	public static class Math
	{
		public static Primitive Abs(Primitive number) => System.Math.Abs(number.Number);

		public static Primitive Floor(Primitive number) => System.Math.Floor(number.Number);
	}

	public static class Program
	{
		public static void Delay(Primitive milliseconds) => Thread.Sleep((int)milliseconds.Number);

		public static void End() => System.Environment.Exit(0);
	}

	public static class Mouse
	{
		// The pointer's x within the window.
		public static Primitive MouseX => GraphicsWindow.Ask(() => GraphicsWindow.Window.Value.PointToClient(Cursor.Position).X);
	}

	public static class Sound
	{
		public static void PlayClick() => SystemSounds.Asterisk.Play();

		public static void PlayChime() => SystemSounds.Exclamation.Play();

		public static void PlayBellRing() => SystemSounds.Beep.Play();
	}
}

namespace Microsoft.SmallBasic.Library.Internal
{
	public static class SmallBasicApplication
	{
		// The window opens at the first call that needs it, so there is nothing to set up here.
		public static void BeginProgram()
		{
		}
	}
}
