// A replacement for the Small Basic library's window and shapes, with only what the game calls.
// The window is a Windows Forms form on its own UI thread; it paints the text and shapes that the
// program's calls leave in the lists below, and raises the program's mouse callbacks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.SmallBasic.Library
{
	public delegate void SmallBasicCallback();

	public static class GraphicsWindow
	{
		internal static Color Brush = Color.Black, Pen = Color.Black;
		internal static float PenSize = 1;
		private static readonly List<Tuple<float, float, string, Color>> texts = new List<Tuple<float, float, string, Color>>();
		internal static readonly Lazy<Form> Window = new Lazy<Form>(Open);

		public static event SmallBasicCallback MouseMove;
		public static event SmallBasicCallback MouseUp;

		/// <summary>
		/// Width can only be set in this stub, whereas the library's GraphicsWindow.Width can also
		/// be read.
		/// </summary>
		public static Primitive Width
		{
			set { Ui(() => Window.Value.ClientSize = new Size((int)value.Number, Window.Value.ClientSize.Height)); }
		}

		public static Primitive Height
		{
			get { return Ask(() => Window.Value.ClientSize.Height); }
			set { Ui(() => Window.Value.ClientSize = new Size(Window.Value.ClientSize.Width, (int)value.Number)); }
		}

		/// <summary>
		/// BackgroundColor, BrushColor and PenColor can only be set in this stub, whereas the
		/// library also lets each of them be read.
		/// </summary>
		public static Primitive BackgroundColor
		{
			set { Ui(() => Window.Value.BackColor = ColorTranslator.FromHtml(value.ToString())); }
		}

		public static Primitive BrushColor
		{
			set { Brush = ColorTranslator.FromHtml(value.ToString()); }
		}

		public static Primitive PenColor
		{
			set { Pen = ColorTranslator.FromHtml(value.ToString()); }
		}

		public static Primitive PenWidth
		{
			set { PenSize = (float)value.Number; }
		}

		public static void DrawText(Primitive x, Primitive y, Primitive text)
		{
			lock (Shapes.All)
				texts.Add(Tuple.Create((float)x.Number, (float)y.Number, text.ToString(), Brush));
		}

		public static void Clear()
		{
			lock (Shapes.All)
			{
				texts.Clear();
				Shapes.All.Clear();
			}
		}

		// Modal: returns when the message box is closed.
		public static void ShowMessage(Primitive text, Primitive title)
		{
			Ui(() => MessageBox.Show(Window.Value, text.ToString(), title.ToString()));
		}

		internal static void Ui(Action action)
		{
			if (Window.Value.InvokeRequired)
				Window.Value.Invoke(action);
			else
				action();
		}

		internal static int Ask(Func<int> question)
		{
			int answer = 0;
			Ui(() => answer = question());
			return answer;
		}

		// Opens the window on a UI thread of its own; closing it ends the program.
		private static Form Open()
		{
			Form form = null;
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				form = new Canvas();
				form.Load += (sender, e) => ready.Set();
				Application.Run(form);
				Environment.Exit(0);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.WaitOne();
			return form;
		}

		private class Canvas : Form
		{
			public Canvas()
			{
				Text = "Graphics Window";
				ClientSize = new Size(640, 480);
				BackColor = Color.White;
				DoubleBuffered = true;
				MouseMove += (sender, e) => GraphicsWindow.MouseMove?.Invoke();
				MouseUp += (sender, e) => GraphicsWindow.MouseUp?.Invoke();
				new System.Windows.Forms.Timer { Interval = 15, Enabled = true }.Tick += (sender, e) => Invalidate();
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				lock (Shapes.All)
				{
					foreach (Tuple<float, float, string, Color> text in texts)
						using (SolidBrush brush = new SolidBrush(text.Item4))
							e.Graphics.DrawString(text.Item3, Font, brush, text.Item1, text.Item2);
					foreach (Shapes.Shape shape in Shapes.All.Values)
						shape.Paint(e.Graphics);
				}
			}
		}
	}

	public static class Shapes
	{
		internal static readonly Dictionary<string, Shape> All = new Dictionary<string, Shape>();
		private static int count;

		internal class Shape
		{
			public bool Ellipse;
			public float Left, Top, Width, Height, PenWidth;
			public Color Brush, Pen;

			public void Paint(Graphics graphics)
			{
				using (SolidBrush brush = new SolidBrush(Brush))
					if (Ellipse)
						graphics.FillEllipse(brush, Left, Top, Width, Height);
					else
						graphics.FillRectangle(brush, Left, Top, Width, Height);
				if (PenWidth > 0)
					using (Pen pen = new Pen(Pen, PenWidth))
						if (Ellipse)
							graphics.DrawEllipse(pen, Left, Top, Width, Height);
						else
							graphics.DrawRectangle(pen, Left, Top, Width, Height);
			}
		}

		public static Primitive AddRectangle(Primitive width, Primitive height) => Add("Rectangle", false, width, height);

		public static Primitive AddEllipse(Primitive width, Primitive height) => Add("Ellipse", true, width, height);

		private static Primitive Add(string kind, bool ellipse, Primitive width, Primitive height)
		{
			lock (All)
			{
				string name = kind + ++count;
				All[name] = new Shape { Ellipse = ellipse, Width = (float)width.Number, Height = (float)height.Number, Brush = GraphicsWindow.Brush, Pen = GraphicsWindow.Pen, PenWidth = GraphicsWindow.PenSize };
				return name;
			}
		}

		// An empty or unknown name is passed over.
		public static void Move(Primitive shapeName, Primitive x, Primitive y)
		{
			lock (All)
				if (All.TryGetValue(shapeName.ToString(), out Shape shape))
				{
					shape.Left = (float)x.Number;
					shape.Top = (float)y.Number;
				}
		}

		public static Primitive GetLeft(Primitive shapeName)
		{
			lock (All)
				return All.TryGetValue(shapeName.ToString(), out Shape shape) ? shape.Left : 0;
		}

		public static Primitive GetTop(Primitive shapeName)
		{
			lock (All)
				return All.TryGetValue(shapeName.ToString(), out Shape shape) ? shape.Top : 0;
		}

		public static void Remove(Primitive shapeName)
		{
			lock (All)
				All.Remove(shapeName.ToString());
		}
	}
}
