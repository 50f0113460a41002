/*
 * Runs a brick-breaking game in the Small Basic graphics window. A ball falls under constant
 * gravity and bounces off the left, right and top edges and off a paddle that follows the mouse.
 * It removes the bricks it touches from a 10-column by 9-row grid. _Main owns the game loop and
 * repeats rounds forever, onmousemove moves the paddle shape that _Main creates, and onmouseup
 * ends the program. All state lives in static fields shared between the loop and the two event
 * handlers.
 */
using Microsoft.SmallBasic.Library;
using Microsoft.SmallBasic.Library.Internal;
internal sealed class _SmallBasicProgram
{
	private static Primitive paddlex;
	private static Primitive width;
	private static Primitive height;
	private static Primitive padsize;
	private static Primitive halfpadsize;
	private static Primitive pad;
	private static Primitive box_width;
	private static Primitive box_height;
	private static Primitive boxcount;
	private static Primitive r;
	private static Primitive c;
	/// <summary>
	/// Bricks are nested arrays indexed first by column r, then by row c, so box[r][c] is the shape
	/// at left r*64+1, top c*24+1; boxenable holds "True" there while that brick stands.
	/// </summary>
	private static Primitive box;
	private static Primitive boxenable;
	private static Primitive x;
	private static Primitive y;
	private static Primitive xspeed;
	private static Primitive yspeed;
	private static Primitive size;
	private static Primitive half_size;
	private static Primitive maxyspeed;
	private static Primitive maxxspeed;
	private static Primitive g;
	private static Primitive ball;
	private static Primitive runstate;
	private static Primitive pady;
	private static Primitive padx;
	private static Primitive padpoint;
	private static Primitive xindex1;
	private static Primitive yindex1;
	private static Primitive xindex2;
	private static Primitive yindex2;
	/// <summary>
	/// Tallies from the four corner probes that decide which velocity components reflect after a
	/// brick hit.
	/// </summary>
	private static Primitive xcrash;
	private static Primitive ycrash;
	internal static void _Main()
	{
		{
			SmallBasicApplication.BeginProgram();
			// Handlers are attached once, before any round, and act on whatever shape pad holds at
			// the time.
			GraphicsWindow.MouseMove += new SmallBasicCallback(onmousemove);
			GraphicsWindow.MouseUp += new SmallBasicCallback(onmouseup);
			width = (Primitive)"640";
			height = (Primitive)"480";
			padsize = (Primitive)"120";
			halfpadsize = padsize / (Primitive)"2";
			while (true)
			{
				// Each round starts from a cleared window, so the previous round's shapes are gone
				// and the paddle, bricks and ball are created again below.
				GraphicsWindow.Clear();
				GraphicsWindow.BrushColor = (Primitive)"White";
				GraphicsWindow.DrawText((Primitive)"2", (Primitive)"420", (Primitive)"Click to end");
				GraphicsWindow.BackgroundColor = (Primitive)"Black";
				GraphicsWindow.BrushColor = (Primitive)"Orange";
				GraphicsWindow.PenWidth = (Primitive)"0";
				pad = Shapes.AddRectangle(padsize, (Primitive)"12");
				GraphicsWindow.BrushColor = (Primitive)"Red";
				box_width = (Primitive)"64";
				box_height = (Primitive)"24";
				boxcount = (Primitive)"0";
				r = (Primitive)"0";
				// Builds 10 columns (r 0 to 9) by 9 rows (c 0 to 8), 90 bricks in all. Each brick
				// is 2 px smaller than its 64x24 cell and offset by 1 px, leaving a gap between
				// neighbours, and boxcount ends at 90.
				while (Primitive.ConvertToBoolean(r <= (Primitive)"9"))
				{
					c = (Primitive)"0";
					while (Primitive.ConvertToBoolean(c <= (Primitive)"8"))
					{
						box = Primitive.SetArrayValue(Primitive.SetArrayValue(Shapes.AddRectangle(box_width - (Primitive)"2", box_height - (Primitive)"2"), Primitive.GetArrayValue(box, r), c), box, r);
						boxenable = Primitive.SetArrayValue(Primitive.SetArrayValue((Primitive)"True", Primitive.GetArrayValue(boxenable, r), c), boxenable, r);
						Shapes.Move(Primitive.GetArrayValue(Primitive.GetArrayValue(box, r), c), r * box_width + (Primitive)"1", c * box_height + (Primitive)"1");
						boxcount += (Primitive)"1";
						c += (Primitive)"1";
					}
					r += (Primitive)"1";
				}
				GraphicsWindow.Width = width;
				GraphicsWindow.Height = height;
				x = width / (Primitive)"2";
				y = height / (Primitive)"2";
				xspeed = (Primitive)"0";
				yspeed = (Primitive)"0";
				size = (Primitive)"16";
				half_size = size / (Primitive)"2";
				maxyspeed = (Primitive)"6";
				maxxspeed = (Primitive)"2";
				x = width / (Primitive)"2";
				y = width / (Primitive)"2";
				// Gravity is added to yspeed every frame, so a ball starting from rest needs 400
				// frames to reach the cap of 6.
				g = (Primitive)0.015;
				GraphicsWindow.BrushColor = (Primitive)"White";
				GraphicsWindow.PenColor = (Primitive)"White";
				ball = Shapes.AddEllipse(size, size);
				runstate = (Primitive)"True";
				// Set only when the last brick goes, so the code after the loop can tell a win
				// from a fall.
				bool cleared = false;
				while (Primitive.ConvertToBoolean(runstate))
				{
					yspeed += g;
					if (Primitive.ConvertToBoolean(yspeed > maxyspeed))
					{
						yspeed = maxyspeed;
					}
					if (Primitive.ConvertToBoolean(yspeed < -maxyspeed))
					{
						yspeed = -maxyspeed;
					}
					if (Primitive.ConvertToBoolean(xspeed > maxxspeed))
					{
						xspeed = maxxspeed;
					}
					if (Primitive.ConvertToBoolean(xspeed < -maxxspeed))
					{
						xspeed = -maxxspeed;
					}
					x += xspeed;
					y += yspeed;
					// The right edge is tested one step ahead (x + size + xspeed), the left edge
					// at the current x. The ball is then placed 1 px inside so the same wall does
					// not trigger again next frame.
					if (Primitive.ConvertToBoolean(Primitive.op_Or(x + size + xspeed >= width, x <= (Primitive)"0")))
					{
						Sound.PlayClick();
						xspeed = -xspeed;
						if (Primitive.ConvertToBoolean(x <= (Primitive)"0"))
						{
							x = (Primitive)"1";
						}
						else
						{
							x = width - size - (Primitive)"1";
						}
					}
					if (Primitive.ConvertToBoolean(y <= (Primitive)"0"))
					{
						Sound.PlayClick();
						yspeed = -yspeed;
						y = (Primitive)"1";
					}
					pady = Shapes.GetTop(pad);
					padx = Shapes.GetLeft(pad);
					// A paddle hit needs the ball's bottom past the paddle's top and horizontal
					// overlap. padpoint is the ball centre's offset from the paddle centre.
					// Example: offset 30 with yspeed 4 gives yspeed = -(2 + (60+16-30)/30) ≈ -3.53
					// and adds 1.5 to xspeed, so off-centre hits angle the ball outward. The ball
					// is then set on top of the paddle.
					if (Primitive.ConvertToBoolean(Primitive.op_And(Primitive.op_And(y + size > pady, x + size >= padx), x <= padx + padsize)))
					{
						Sound.PlayClick();
						padpoint = x + half_size - (padx + halfpadsize);
						yspeed = -(yspeed * (Primitive)0.5 + (halfpadsize + size - Math.Abs(padpoint)) / (Primitive)"30");
						xspeed += padpoint / (Primitive)"20";
						y = pady - size;
					}
					Shapes.Move(ball, x, y);
					// Maps the ball's top-left and bottom-right corners to grid cells, giving four
					// probes. Cells with no stored entry read as false, so probes outside the grid
					// hit nothing.
					xindex1 = Math.Floor(x / box_width);
					yindex1 = Math.Floor(y / box_height);
					xindex2 = Math.Floor((x + size) / box_width);
					yindex2 = Math.Floor((y + size) / box_height);
					xcrash = (Primitive)"0";
					ycrash = (Primitive)"0";
					// Each lit corner adds to the tallies with signs chosen so that matching
					// corners cancel. Top-left plus top-right give xcrash 0, ycrash 2, so only
					// yspeed reflects. Top-left plus bottom-left give xcrash 2, ycrash 0. One
					// corner alone flips both, and four probes inside one brick sum to zero.
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex1), yindex1)))
					{
						xcrash = (Primitive)"1";
						ycrash = (Primitive)"1";
					}
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex2), yindex1)))
					{
						xcrash -= (Primitive)"1";
						ycrash += (Primitive)"1";
					}
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex1), yindex2)))
					{
						xcrash += (Primitive)"1";
						ycrash -= (Primitive)"1";
					}
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex2), yindex2)))
					{
						xcrash -= (Primitive)"1";
						ycrash -= (Primitive)"1";
					}
					// Each removal re-reads boxenable, so when two probes land in the same cell,
					// the brick is removed and counted only once.
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex1), yindex1)))
					{
						Sound.PlayClick();
						boxenable = Primitive.SetArrayValue(Primitive.SetArrayValue((Primitive)"False", Primitive.GetArrayValue(boxenable, xindex1), yindex1), boxenable, xindex1);
						Shapes.Remove(Primitive.GetArrayValue(Primitive.GetArrayValue(box, xindex1), yindex1));
						boxcount -= (Primitive)"1";
					}
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex2), yindex1)))
					{
						Sound.PlayClick();
						boxenable = Primitive.SetArrayValue(Primitive.SetArrayValue((Primitive)"False", Primitive.GetArrayValue(boxenable, xindex2), yindex1), boxenable, xindex2);
						Shapes.Remove(Primitive.GetArrayValue(Primitive.GetArrayValue(box, xindex2), yindex1));
						boxcount -= (Primitive)"1";
					}
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex1), yindex2)))
					{
						Sound.PlayClick();
						boxenable = Primitive.SetArrayValue(Primitive.SetArrayValue((Primitive)"False", Primitive.GetArrayValue(boxenable, xindex1), yindex2), boxenable, xindex1);
						Shapes.Remove(Primitive.GetArrayValue(Primitive.GetArrayValue(box, xindex1), yindex2));
						boxcount -= (Primitive)"1";
					}
					if (Primitive.ConvertToBoolean(Primitive.GetArrayValue(Primitive.GetArrayValue(boxenable, xindex2), yindex2)))
					{
						Sound.PlayClick();
						boxenable = Primitive.SetArrayValue(Primitive.SetArrayValue((Primitive)"False", Primitive.GetArrayValue(boxenable, xindex2), yindex2), boxenable, xindex2);
						Shapes.Remove(Primitive.GetArrayValue(Primitive.GetArrayValue(box, xindex2), yindex2));
						boxcount -= (Primitive)"1";
					}
					// Checked before the reflections, so the round stops as soon as the last brick
					// is removed.
					if (Primitive.ConvertToBoolean(boxcount == (Primitive)"0"))
					{
						cleared = true;
						break;
					}
					// Each reflection from a brick keeps 90% of the speed.
					if (Primitive.ConvertToBoolean(xcrash != (Primitive)"0"))
					{
						xspeed = -xspeed * (Primitive)0.9;
					}
					if (Primitive.ConvertToBoolean(ycrash != (Primitive)"0"))
					{
						yspeed = -yspeed * (Primitive)0.9;
					}
					// Paces the loop at one frame per 7 ms; all speeds are in pixels per frame.
					Program.Delay((Primitive)"7");
					// The ball has passed the bottom edge. This is a loss, because cleared is
					// still false.
					if (Primitive.ConvertToBoolean(y > height))
					{
						break;
					}
				}
				if (cleared)
				{
					Sound.PlayChime();
					GraphicsWindow.ShowMessage((Primitive)"You Win", (Primitive)"CLEAR");
				}
				else
				{
					Sound.PlayBellRing();
					GraphicsWindow.ShowMessage((Primitive)"You Lose", (Primitive)"GAME OVER");
				}
			}
		}
	}
	/// <summary>
	/// Centres the paddle on the mouse's x and keeps it flush with the window bottom, since it is
	/// 12 px tall. _Main reads the paddle's position back every frame with GetTop and GetLeft.
	/// </summary>
	internal static void onmousemove()
	{
		paddlex = Mouse.MouseX;
		Shapes.Move(pad, paddlex - padsize / (Primitive)"2", GraphicsWindow.Height - (Primitive)"12");
	}
	/// <summary>
	/// Releasing any mouse button ends the program, as the on-screen hint says.
	/// </summary>
	internal static void onmouseup()
	{
		Program.End();
	}
	public _SmallBasicProgram()
	{
	}
}
