/*
 * Lays out and paints a control-flow graph from the Nodes and Rules that callers supply, and lists
 * entry-to-exit routes for an animated walkthrough. DrawIt is the main entry point. On its first
 * call it copies node coordinates into points and fits them to the chart area. In movie mode it
 * also builds a forward adjacency list and a route list once, then keeps them. Mouse_In_Node,
 * Mouse_Move and Mouse_Wheel share transform_move and transform_scale with DrawIt, so hit tests
 * use the same pan and zoom as painting, and the node a hit finds becomes where the animation
 * starts. Optimization drops isolated or empty pass-through nodes and renumbers Ids so that Rules
 * indices match positions in Nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using Legal.Compiler;


namespace Legal.Graph
{
	public partial class TupleGraph
	{
		/// <summary>
		/// Forward adjacency list built once in movie mode by GetGraph(0x10); entry i holds the
		/// successors of node i.
		/// </summary>
		private List<List<int>> adjacency = new();
		/// <summary>
		/// Routes from Get_Executable_Paths, each a list of node indices; built once and reused on
		/// later movie frames.
		/// </summary>
		private List<List<int>> paths = new();
		/// <summary>
		/// Layout coordinates in chart space, one per node in Nodes order; while this list is
		/// empty, DrawIt rebuilds it and refits the layout.
		/// </summary>
		private List<Point2D> points = new();
		/// <summary>
		/// DrawIt applies transform_move first and then transform_scale, so screen = transform_move
		/// + transform_scale * chart.
		/// </summary>
		private float transform_scale = 1.0F;
		private PointF transform_move = new(0.0F, 0.0F);
		/// <summary>
		/// Index of the node last found under the mouse, or -1; each route's animated steps begin
		/// at its first visit to this node.
		/// </summary>
		private int start_node = -1;
		/// <summary>
		/// Top of the source listing; it only ever decreases, by 20 for each listed line drawn past
		/// the bottom, and this carries over to later frames.
		/// </summary>
		private int start_y = 10;
		/// <summary>
		/// Number of animation steps already revealed; each movie frame adds one and it wraps to 0,
		/// and DrawIt resets it when movie is false.
		/// </summary>
		private int start_count = 0;
		private int start_path = 0;
		private int start_x = 10;

		//----------------------------------------------------------------------------
		private static double arrow_length = 15.0;
		/// <summary>
		/// Arrowhead length along the edge and half-width across it, in chart units.
		/// </summary>
		private static double arrow_width = 3.0;


		//----------------------------------------------------------------------------
		private static int alpha = 255;
		private static Font node_font = new Font("Consolas", 9);
		private static SolidBrush node_font_brush = new(Color.FromArgb(128, 120, 160, 120));
		private static StringFormat stringFormat = new();
		private static Pen link_line_pen = new(Color.FromArgb(120, 160, 120), 2);
		private static SolidBrush link_line_brush = new(Color.FromArgb(120, 160, 120));
		private static Pen relink_line_pen = new(Color.FromArgb(200, 0, 200), 2);
		private static SolidBrush relink_line_brush = new(Color.FromArgb(200, 0, 200));

		/// <summary>
		/// Seeded from the clock, so Optimization numbers and Monte Carlo branch choices differ
		/// from run to run.
		/// </summary>
		private Random rnd { get; set; } = new((int)DateTime.Now.Ticks);
		/// <summary>
		/// Node i must have Id i, because points, adjacency, paths and the draw helpers index by Id
		/// and by position interchangeably.
		/// </summary>
		public List<TupleNode> Nodes { get; set; } = new();
		/// <summary>
		/// From and To are indices into Nodes; FromNumber and ToNumber are used only while
		/// Optimization runs.
		/// </summary>
		public List<TupleRule> Rules { get; set; } = new();


		//----------------------------------------------------------------------------
		private void __node_color_init()
		{
			// Centers label text both ways inside each shape's bounding rectangle.
			stringFormat.Alignment = StringAlignment.Center;
			stringFormat.LineAlignment = StringAlignment.Center;

#pragma warning disable CA1416
			// FromArgb(alpha, color) keeps the RGB and swaps only the alpha; the pens are static,
			// so every later link drawing uses this frame's opacity.
			link_line_pen.Color = Color.FromArgb(alpha, link_line_pen.Color);
			link_line_brush.Color = Color.FromArgb(alpha, link_line_brush.Color);

			relink_line_pen.Color = Color.FromArgb(alpha, relink_line_pen.Color);
			relink_line_brush.Color = Color.FromArgb(alpha, relink_line_brush.Color);
#pragma warning restore CA1416
		}

		/// <summary>
		/// Maps a screen point back to chart space by undoing the pan and then the zoom, the
		/// reverse of DrawIt's order, and tests it against each node's HotBox. Example:
		/// transform_move (100,50), scale 2 and mouse (300,150) give chart point (100,50). As a
		/// side effect it sets start_node.
		/// </summary>
		public bool Mouse_In_Node(PointF mouse)
		{
			mouse.X -= transform_move.X;
			mouse.Y -= transform_move.Y;

			mouse.X /= transform_scale;
			mouse.Y /= transform_scale;

			// Cleared first so that a miss drops the previous selection.
			start_node = -1;

			for (int i = 0; i < Nodes.Count; i++)
			{
				if (mouse.X >= Nodes[i].HotBox.Left)
				{
					if (mouse.X <= Nodes[i].HotBox.Right)
					{
						if (mouse.Y >= Nodes[i].HotBox.Top)
						{
							if (mouse.Y <= Nodes[i].HotBox.Bottom)
							{
								// When hot boxes overlap, the first node in Nodes order wins.
								start_node = i;
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The pan is in screen pixels and is not divided by the zoom.
		/// </summary>
		public void Mouse_Move(float dx, float dy)
		{
			transform_move.X += dx;
			transform_move.Y += dy;
		}

		/// <summary>
		/// Zoom compounds: a delta of 0.1 multiplies the scale by 1.1, and a delta of -0.1
		/// multiplies it by 0.9.
		/// </summary>
		public void Mouse_Wheel(float delta)
		{
			transform_scale *= 1.0F + delta;
		}

		//----------------------------------------------------------------------------
		public void DrawIt(
			Graphics g,
			SizeF size,
			PointF mouse,
			bool movie
			)
		{
			// Splits the width into tenths. For a width of 1000, x0 is 100, width is 200 and
			// width2 is 700. The layout call passes width as its x0 and width2 as its width, so
			// the graph is centered at x 550, and the code listing starts at 900.
			int x0 = (int)(size.Width / 10);
			int width = x0 * 2;
			int width2 = (int)size.Width - x0 - width;

			int y0 = 0;
			int height = (int)(size.Height);

			// Layout runs only once; with fewer than two nodes nothing is drawn, and points is
			// emptied again so that a later call lays out the nodes it then holds.
			if (points.Count == 0)
			{
				points = GetNodes();
				if (points.Count < 2)
				{
					points.Clear();
					return;
				}

				__points_center_and_scale(g, width, y0, width2, height);

			}

			if (movie)
			{
				// 0x10 asks for From→To edges only, skipping rules whose Direction is negative,
				// and sorts successors by token.
				if (adjacency.Count == 0)
				{
					adjacency = GetGraph(0x10);
				}

				if (paths.Count == 0)
				{
					paths = Get_Executable_Paths(adjacency);
				}
			}
			else
			{
				// Leaving movie mode restarts the animation from its first step.
				start_count = 0;
			}

			// Hover brightens the links and also updates start_node for the animation.
			alpha = Mouse_In_Node(mouse) ? 255 : 128;

			List<List<int>> all_steps = new();
			List<int> road = new();
			int allstep = 0;
			if (movie)
			{
				alpha = 128;
				all_steps = __draw_movie_steps(out allstep, out road);
			}

			// Must follow the alpha assignments so the static pens pick up this frame's opacity.
			__node_color_init();

			g.TranslateTransform(transform_move.X, transform_move.Y);
			g.ScaleTransform(transform_scale, transform_scale);
			for (int i = 0; i < Rules.Count; i++)
			{
				TupleRule rule = Rules[i];

				// TEMPLATE rules are never drawn.
				if (rule.Direction == TupleRuleType.TEMPLATE)
				{
					continue;
				}

				// In movie mode an edge is bright only if road holds From immediately followed by
				// To.
				__draw_link(g, rule, movie ? __draw_road_rule(road, rule.From, rule.To) ? 255 : 128 : alpha, movie);
			}

			for (int i = 0; i < Nodes.Count; i++)
			{
				TupleNode nx = Nodes[i];

				// A node is bright if it appears anywhere on road.
				__draw_node(g, nx, movie ? road.Contains(i) ? 255 : 128 : alpha);
			}

			// Restores screen coordinates so the listing ignores pan and zoom.
			g.ResetTransform();

			// The listing appears only while a node is selected.
			if (movie && start_node >= 0)
			{
				__draw_movie_codes(g, size, all_steps, allstep);
			}

		}

		//----------------------------------------------------------------------------

		private List<List<int>> __draw_movie_steps(out int steps_sum, out List<int> road)
		{
			// Walks every route and counts as steps each node from the first visit to start_node
			// onward; steps_sum totals them across routes. road receives the steps of the route in
			// which the running count reaches start_count, up to that step. Example: with routes
			// [0,1,2,3] and [0,1,4], start_node 1 and start_count 4, the first route gives steps
			// 0–2, the second gives steps 3–4, road is [1,4] and steps_sum is 5.
			steps_sum = 0;

			List<List<int>> all_steps = new();
			road = new();

			bool around = false;

			for (int i = 0; i < paths.Count; i++)
			{
				// Once the target step is reached, road is frozen for all later routes.
				if (!around)
				{
					road.Clear();
				}

				List<int> steps_one = new();
				var not_skip = false;

				for (int s = 0; s < paths[i].Count; s++)
				{
					if (paths[i][s] == start_node)
					{
						not_skip = true;
					}

					if (not_skip && steps_sum <= start_count && !around)
					{
						road.Add(paths[i][s]);
					}

					if (not_skip && steps_sum == start_count)
					{
						around = true;
					}

					if (not_skip)
					{
						steps_one.Add(paths[i][s]);
					}

					steps_sum += not_skip ? 1 : 0;
				}

				// Routes that never visit start_node add an empty list, so indices still match
				// paths.
				all_steps.Add(steps_one);
			}

			return all_steps;
		}

		/// <summary>
		/// Direction matters: road [2,5] matches the edge 2→5 but not 5→2.
		/// </summary>
		private bool __draw_road_rule(List<int> road, int from, int to)
		{
			for (int i = 0; i < road.Count - 1; i++)
			{
				if (road[i] == from && road[i + 1] == to)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Lists the source lines of the first start_count steps in the right-hand tenth, with a
		/// "PATH: nnn" header per route. Step start_count-1 is drawn largest in bright red and the
		/// step before it in dark red. It then advances start_count, so each call reveals one more
		/// step and the sequence wraps after steps_sum.
		/// </summary>
		private void __draw_movie_codes(
			Graphics g,
			SizeF size,
			List<List<int>> steps,
			int steps_sum
			)
		{
			if (steps == null)
			{
				return;
			}

			if (steps.Count == 0)
			{
				return;
			}

			int sc = 0;
			int y = start_y;

			using var node_font_all = new Font("Consolas", 9);
			using var node_font_current = new Font("Consolas", 11);
			using var node_font_new = new Font("Consolas", 15);

			using var node_font_brush_all = new SolidBrush(Color.FromArgb(128, 0x7A, 0xC0, 0xC0));
			using var node_font_brush_current = new SolidBrush(Color.FromArgb(128, 0x80, 0, 0));
			using var node_font_brush_new = new SolidBrush(Color.FromArgb(128, 255, 0, 0));

			for (int i = 0; i < steps.Count; i++)
			{
				// Stops before any header once the revealed steps are used up; with start_count 0
				// nothing is listed.
				if (sc >= start_count)
				{
					break;
				}

				g.DrawString(
					"PATH: " + $"{i:D3}",
					node_font,
					Brushes.White,
					size.Width - size.Width / 10,
					y);
				y += 20;

				for (int k = 0; k < steps[i].Count; k++, sc++)
				{
					if (sc >= start_count)
					{
						break;
					}

					// One step can list several lines; empty lines are dropped and each line is
					// prefixed with the node index, for example "007: ".
					string[] nn = Nodes[steps[i][k]].Code.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

					for (int j = 0; j < nn.Length; j++)
					{
						string txt = $"{steps[i][k]:D3}" + ": " + nn[j];
						Font fon = node_font_all;
						// sc counts steps, not lines, so all lines of one step share its font and
						// brush.
						if (sc == start_count - 2)
						{
							fon = node_font_current;
						}

						if (sc == start_count - 1)
						{
							fon = node_font_new;
						}

						SolidBrush brush = node_font_brush_all;
						if (sc == start_count - 2)
						{
							brush = node_font_brush_current;
						}

						if (sc == start_count - 1)
						{
							brush = node_font_brush_new;
						}

						g.DrawString(
							txt,
							fon,
							brush,

							size.Width - size.Width / 10,
							y);
						y += 20;
						// Every line past the bottom pulls later frames up by 20, which scrolls
						// the listing.
						if (y > size.Height)
						{
							start_y -= 20;
						}
					}
				}

				y += 20;
			}

			// Advances the animation even when this call listed nothing, so a start_count of 0
			// becomes 1 on the next frame.
			start_count++;
			if (start_count >= steps_sum)
			{
				// Wraps at steps_sum so the animation loops.
				start_count = 0;
			}
		}

		/// <summary>
		/// Chooses a shape by node kind. The order of the tests matters: CONTROL nodes become a try
		/// circle by Content, then a loop hexagon by Name, and only then a condition ellipse. A TRY
		/// node with any other Content, and any unmatched kind, gets the end circle.
		/// </summary>
		private void __draw_node(Graphics g, TupleNode nx, int _alpha)
		{
			if (nx.Type == TupleNodeType.BEGIN)
			{
				__draw_begin(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.END)
			{
				__draw_end(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.RETURN)
			{
				__draw_end(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.THROW)
			{
				__draw_end(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.BREAK)
			{
				__draw_end(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.CONTINUE)
			{
				__draw_end(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.IF)
			{
				__draw_if(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.SWITCH)
			{
				__draw_switch(g, nx, _alpha);
				return;
			}

			if ((nx.Type == TupleNodeType.CONTROL || nx.Type == TupleNodeType.TRY) && (nx.Content == "try" || nx.Content == "lock" || nx.Content == "unlock" || nx.Content == "checked" || nx.Content == "unchecked"))
			{
				__draw_try(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.LOOP)
			{
				__draw_for(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.CONTROL && (nx.Name == "for" || nx.Name == "foreach" || nx.Name == "while" || nx.Name == "do"))
			{
				__draw_for(g, nx, _alpha);
				return;
			}

			// MIDDLE, EXIT and GOTO nodes are drawn as small grey dots with no label.
			if (nx.Type == TupleNodeType.MIDDLE || nx.Type == TupleNodeType.EXIT || nx.Type == TupleNodeType.GOTO)
			{
				__draw_middle(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.STATEMENT)
			{
				__draw_statement(g, nx, _alpha);
				return;
			}

			if (nx.Type == TupleNodeType.CONTROL || nx.Type == TupleNodeType.BRANCH)
			{
				__draw_condition(g, nx, _alpha);
				return;
			}

			__draw_end(g, nx, _alpha);
		}

		//----------------------------------------------------------------------------
		private void __draw_if(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			// A rhombus 6·rad wide and 2·rad tall around points[Id], which is 150×50 with the
			// default rad of 25. The side vertices are nudged by 1 in y, and the label is clipped
			// to the bounding rectangle passed to AddHotCircle.
			using Pen pen_border = new(Color.FromArgb(_alpha, 255, 255, 255), 2.0F);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 100, 100, 255));
			using SolidBrush brush_text = new(Color.FromArgb(_alpha, 255, 255, 255));

			PointF center = new((float)points[node.Id].X, (float)points[node.Id].Y);

			PointF[] rhomb = {
					new (center.X,        center.Y - rad),
					new (center.X + rad * 3.0F, center.Y + 1.0F),
					new (center.X,        center.Y + rad),
					new (center.X - rad * 3.0F, center.Y - 1.0F),
					new (center.X,        center.Y - rad),
				};

			g.FillPolygon(brush_back, rhomb);
			g.DrawPolygon(pen_border, rhomb);

			RectangleF rectf = new((float)points[node.Id].X - rad * 3.0F, (float)points[node.Id].Y - rad, rad * 6.0F, rad * 2.0F);

			g.SetClip(rectf);
			g.DrawString(node.Content.Trim(), node_font, brush_text, rectf, stringFormat);
			g.ResetClip();

			node.AddHotCircle(rectf, rad);
		}

		/// <summary>
		/// The same 150×50 bounding rectangle as the rhombus, filled as an ellipse, with the
		/// half-axes 3·rad and rad handed to AddHotEllipse.
		/// </summary>
		private void __draw_switch(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 255, 255, 255), 2.0F);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 100, 100, 255));
			using SolidBrush brush_text = new(Color.FromArgb(_alpha, 255, 255, 255));

			// Circle
			RectangleF rectf = new(
				(float)points[node.Id].X - rad * 3.0F,
				(float)points[node.Id].Y - rad,
				rad * 6.0F,
				rad * 2.0F
				);

			g.FillEllipse(brush_back, rectf);
			g.DrawEllipse(pen_border, rectf);

			g.SetClip(rectf);
			g.DrawString(node.Content.Trim(), node_font, brush_text, rectf, stringFormat);
			g.ResetClip();

			node.AddHotEllipse(rectf, rad * 3.0F, rad);
		}

		/// <summary>
		/// Same ellipse as a switch, but with a thinner dark-blue border.
		/// </summary>
		private void __draw_condition(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 0, 0, 200), 1.0F);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 100, 100, 255));
			using SolidBrush brush_text = new(Color.FromArgb(_alpha, 255, 255, 255));

			// Circle
			RectangleF rectf = new(
				(float)points[node.Id].X - rad * 3.0F,
				(float)points[node.Id].Y - rad,
				rad * 6.0F,
				rad * 2.0F
				);

			g.FillEllipse(brush_back, rectf);
			g.DrawEllipse(pen_border, rectf);

			g.SetClip(rectf);
			g.DrawString(node.Content.Trim(), node_font, brush_text, rectf, stringFormat);
			g.ResetClip();

			node.AddHotEllipse(rectf, rad * 3.0F, rad);
		}

		/// <summary>
		/// A circle of diameter 2·rad, which is 50 by default, filled dark green.
		/// </summary>
		private void __draw_begin(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 255, 255, 255), 2.0F);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 0, 128, 0));
			using SolidBrush brush_text = new(Color.FromArgb(_alpha, 200, 200, 0));

			// Circle
			RectangleF rectf = new(
				(float)points[node.Id].X - rad,
				(float)points[node.Id].Y - rad,
				rad * 2.0F,
				rad * 2.0F
				);

			g.FillEllipse(brush_back, rectf);

			pen_border.Alignment = PenAlignment.Center;
			g.DrawEllipse(pen_border, rectf);

			g.SetClip(rectf);
			g.DrawString(node.Content.Trim(), node_font, brush_text, rectf, stringFormat);
			g.ResetClip();

			node.AddHotCircle(rectf, rad);
		}

		/// <summary>
		/// The default rad of 5 gives a 10-unit dot.
		/// </summary>
		private void __draw_middle(Graphics g, TupleNode node, int _alpha, float rad = 5.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 128, 128, 128), 1);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 192, 192, 192));

			// Circle
			RectangleF rectf = new(
				(float)points[node.Id].X - rad,
				(float)points[node.Id].Y - rad,
				rad * 2.0F,
				rad * 2.0F
				);

			g.FillEllipse(brush_back, rectf);
			g.DrawEllipse(pen_border, rectf);

			node.AddHotCircle(rectf, rad);
		}

		/// <summary>
		/// Same circle as begin but filled dark red; it serves every terminating kind and is the
		/// fallback for unmatched kinds.
		/// </summary>
		private void __draw_end(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 255, 255, 255), 2.0F);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 128, 0, 0));
			using SolidBrush brush_text = new(Color.FromArgb(_alpha, 200, 200, 0));

			// Circle
			RectangleF rectf = new(
				(float)points[node.Id].X - rad,
				(float)points[node.Id].Y - rad,
				rad * 2.0F,
				rad * 2.0F
				);

			g.FillEllipse(brush_back, rectf);

			pen_border.Alignment = PenAlignment.Center;
			g.DrawEllipse(pen_border, rectf);

			g.SetClip(rectf);
			g.DrawString(node.Content.Trim(), node_font, brush_text, rectf, stringFormat);
			g.ResetClip();

			node.AddHotCircle(rectf, rad);
		}

		/// <summary>
		/// A 150×50 box with left-aligned lines. Content needs at least one non-empty line, because
		/// the first one is measured for the line height. The text color ignores _alpha.
		/// </summary>
		private void __draw_statement(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 120, 120, 120), 1);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 195, 195, 195));
			using SolidBrush brush_text = new(Color.FromArgb(32, 32, 32));

			RectangleF rectf = new(
				(float)points[node.Id].X - rad * 3.0F,
				(float)points[node.Id].Y - rad,
				rad * 6.0F,
				rad * 2.0F
				);

			g.FillRectangle(brush_back, rectf);
			g.DrawRectangle(pen_border, rectf.X, rectf.Y, rectf.Width, rectf.Height);

			var list = node.Content.Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			var ftspc = g.MeasureString(list[0], node_font);
			var ftheight = ftspc.Height;
			var increment = list.Length;

			// Starting offset: one line is centered, two start one line height above center, three
			// or more start 1.5 heights above. Example: height 50 and line height 14 give 18, 11
			// and 4; lines past the third are clipped.
			var yline = rectf.Height / 2 - ftheight / 2;
			if (increment == 2)
			{
				yline = rectf.Height / 2 - ftheight;
			}
			else if (increment >= 3)
			{
				yline = rectf.Height / 2 - ftheight - ftheight / 2;
			}

			g.SetClip(rectf);
			foreach (var ln in list)
			{
				g.DrawString(ln, node_font, brush_text, rectf.Left + 5, rectf.Top + yline);
				yline += ftheight;
			}
			g.ResetClip();

			node.AddHotRectangle(rectf);
		}

		/// <summary>
		/// A hexagon with flat top and bottom from -2.5·rad to 2.5·rad and side points at ±3·rad,
		/// which is a 150×50 span by default.
		/// </summary>
		private void __draw_for(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 255, 255, 255), 2.0F);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 255, 100, 255));
			using SolidBrush brush_text = new(Color.FromArgb(_alpha, 255, 255, 255));

			PointF center = new((float)points[node.Id].X, (float)points[node.Id].Y);

			PointF[] pg = {
					new (center.X + rad * 2.5F,    center.Y - rad),
					new (center.X + rad * 3.0F,    center.Y + 1.0F),
					new (center.X + rad * 2.5F,    center.Y + rad),
					new (center.X - rad * 2.5F,    center.Y + rad),
					new (center.X - rad * 3.0F,    center.Y - 1.0F),
					new (center.X - rad * 2.5F,    center.Y - rad),
				};

			g.FillPolygon(brush_back, pg);
			g.DrawPolygon(pen_border, pg);

			RectangleF rectf = new(
				(float)points[node.Id].X - rad * 3.0F,
				(float)points[node.Id].Y - rad,
				rad * 6.0F,
				rad * 2.0F
				);

			g.SetClip(rectf);
			g.DrawString(node.Content.Trim(), node_font, brush_text, rectf, stringFormat);
			g.ResetClip();

			node.AddHotPolygon(rectf, pg);
		}

		/// <summary>
		/// A yellow circle of diameter 2·rad for try, lock, unlock, checked and unchecked.
		/// </summary>
		private void __draw_try(Graphics g, TupleNode node, int _alpha, float rad = 25.0F)
		{
			using Pen pen_border = new(Color.FromArgb(_alpha, 255, 255, 255), 2.0F);
			using SolidBrush brush_back = new(Color.FromArgb(_alpha, 255, 255, 0));
			using SolidBrush brush_text = new(Color.FromArgb(_alpha, 255, 255, 255));

			RectangleF rectf = new(
				(float)points[node.Id].X - rad,
				(float)points[node.Id].Y - rad,
				rad * 2.0F,
				rad * 2.0F
				);

			g.FillEllipse(brush_back, rectf);
			g.DrawEllipse(pen_border, rectf);

			g.SetClip(rectf);
			g.DrawString(node.Content.Trim(), node_font, brush_text, rectf, stringFormat);
			g.ResetClip();

			node.AddHotCircle(rectf, rad);
		}

		/// <summary>
		/// Draws one rule inside the chart's pan and zoom: along its routed Path when it has one,
		/// else straight from points[From] to points[To]. Path points are in the raw layout units
		/// of Nodes[i].X/Y, so they are mapped by the uniform scale and offset that take
		/// Nodes[From] and Nodes[To] to points[From] and points[To]. The line stops where it
		/// crosses the target's outline, and the arrowhead is put there.
		/// </summary>
		private void __draw_link(Graphics g, TupleRule rule, int _alpha, bool movie)
		{
			Pen pen_base = rule.HighLight ? relink_line_pen : link_line_pen;
			SolidBrush brush_base = rule.HighLight ? relink_line_brush : link_line_brush;
			using Pen pen = new(Color.FromArgb(_alpha, pen_base.Color), pen_base.Width);
			using SolidBrush brush = new(Color.FromArgb(_alpha, brush_base.Color));

			Point2D from = points[rule.From];
			Point2D to = points[rule.To];
			List<PointF> line = new() { new((float)from.X, (float)from.Y), new((float)to.X, (float)to.Y) };

			Point2D raw_from = new(Nodes[rule.From].X, Nodes[rule.From].Y);
			double raw_length = Point2D.Distance(raw_from, new Point2D(Nodes[rule.To].X, Nodes[rule.To].Y));
			if (rule.Path.Count >= 2 && raw_length > 0)
			{
				double scale = Point2D.Distance(from, to) / raw_length;
				line.Clear();
				foreach (Point p in rule.Path)
				{
					line.Add(new((float)(from.X + (p.X - raw_from.X) * scale), (float)(from.Y + (p.Y - raw_from.Y) * scale)));
				}
			}

			// The last segment that crosses the target's outline ends the line at the crossing.
			for (int k = line.Count - 2; k >= 0; k--)
			{
				if (Nodes[rule.To].Intersection(line[k], line[k + 1], out PointF pp))
				{
					line.RemoveRange(k + 1, line.Count - k - 1);
					line.Add(pp);
					break;
				}
			}

			for (int k = 0; k < line.Count - 1; k++)
			{
				__draw_link_line(g, pen, line[k], line[k + 1]);
			}

			PointF p1 = line[line.Count - 2];
			PointF p2 = line[line.Count - 1];
			if (p1 != p2)
			{
				__draw_link_arrow(g, pen, brush, p1, p2);
			}
		}

		private void __draw_link_line(Graphics g, Pen pn, PointF p1, PointF p2)
		{
			g.DrawLine(pn, p1, p2);
		}

		/// <summary>
		/// Builds a triangle with its tip at p2. The base center lies arrow_length back along
		/// p1→p2, and the corners sit arrow_width to either side of it at right angles. Example: p1
		/// (0,0) and p2 (100,0) give a base center of (85,0) and corners (85,3) and (85,-3).
		/// </summary>
		private void __draw_link_arrow(Graphics g, Pen pn, SolidBrush sb, PointF p1, PointF p2)
		{
			double dx = p2.X - p1.X;
			double dy = p2.Y - p1.Y;
			double dxy = Math.Sqrt(dx * dx + dy * dy);

			double l_x = p2.X - dx * arrow_length / dxy;
			double l_y = p2.Y - dy * arrow_length / dxy;

			PointF a1 = new((float)(l_x - arrow_width * dy / dxy), (float)(l_y + arrow_width * dx / dxy));
			PointF a2 = new((float)(l_x + arrow_width * dy / dxy), (float)(l_y - arrow_width * dx / dxy));
			PointF[] arrow = { p2, a2, a1 };

			g.FillPolygon(sb, arrow);
			g.DrawPolygon(pn, arrow);
		}

		/// <summary>
		/// Returns the mean of all layout points.
		/// </summary>
		private Point2D __points_center()
		{
			Point2D p = new();
			for (int i = 0; i < points.Count; i++)
			{
				Point2D mx = points[i];
				p.X += mx.X;
				p.Y += mx.Y;
			}

			p /= points.Count;

			return p;
		}

		/// <summary>
		/// Returns [minx, maxx, miny, maxy] of the layout points.
		/// </summary>
		private double[] __points_box()
		{
			double minx = float.MaxValue;
			double maxx = float.MinValue;
			double miny = float.MaxValue;
			double maxy = float.MinValue;

			for (int i = 0; i < points.Count; i++)
			{
				Point2D mx = points[i];

				if (mx.X < minx)
				{
					minx = mx.X;
				}

				if (mx.X > maxx)
				{
					maxx = mx.X;
				}

				if (mx.Y < miny)
				{
					miny = mx.Y;
				}

				if (mx.Y > maxy)
				{
					maxy = mx.Y;
				}
			}

			return new[] { minx, maxx, miny, maxy };
		}

		/// <summary>
		/// Scales by 1/larger extent so the longer side spans exactly 1, centers the shorter side,
		/// and shifts everything into [-0.5,0.5]. Example: box x 0..200 and y 0..100 give dt 0.005
		/// and a y offset of 0.25, so (200,100) becomes (0.5,0.25) and (0,0) becomes (-0.5,-0.25).
		/// </summary>
		private double __points_normalization(double[] box)
		{
			double stretch_x = box[1] - box[0];
			double stretch_y = box[3] - box[2];
			double dt = 1.0 / Math.Max(stretch_x, stretch_y);
			stretch_x = (1.0 - (stretch_x * dt)) / 2.0;
			stretch_y = (1.0 - (stretch_y * dt)) / 2.0;

			for (int i = 0; i < points.Count; i++)
			{
				Point2D mx = points[i];
				mx.X = (mx.X - box[0]) * dt + stretch_x - 0.5;
				mx.Y = (mx.Y - box[2]) * dt + stretch_y - 0.5;
			}

			return dt;
		}

		/// <summary>
		/// Returns the smallest distance between any two distinct points, checked over every pair,
		/// and the mean length of all rule edges.
		/// </summary>
		private double[] __points_min_distance()
		{
			double min_dis = float.MaxValue;

			for (int i = 0; i < points.Count; i++)
			{
				Point2D p1 = points[i];
				for (int j = 0; j < points.Count; j++)
				{
					if (i != j)
					{
						Point2D p2 = points[j];

						double dis = Point2D.Distance(p1, p2);
						if (dis < min_dis)
						{
							min_dis = dis;
						}
					}
				}
			}

			double rule_dis = 0.0;

			for (int i = 0; i < Rules.Count; i++)
			{
				Point2D from = points[Rules[i].From];
				Point2D to = points[Rules[i].To];
				rule_dis += Point2D.Distance(from, to);
			}

			rule_dis /= Rules.Count;

			return new[] { min_dis, rule_dis };
		}

		/// <summary>
		/// Multiplies the box extent by min_length; a 200×100 box with 70 gives 14000×7000.
		/// </summary>
		private double[] __points_image_size(double[] box, double min_length)
		{
			return new[] { (box[1] - box[0]) * min_length, (box[3] - box[2]) * min_length };
		}

		/// <summary>
		/// Uses the raw box from before normalization to estimate the drawn size at 70 units per
		/// layout unit. If it fits, the normalized points are stretched to 90% of the region's
		/// shorter side at zoom 1. Otherwise they are stretched by 0.9·img_size[1] and the zoom
		/// shrinks to fit. Either way the origin is moved to the region's center.
		/// </summary>
		private void __points_center_and_scale(Graphics g, int x0, int y0, int width, int height)
		{
			Point2D center = __points_center();
			double[] box = __points_box();
			double zoom = __points_normalization(box);

			double[] img_size = __points_image_size(box, 70);
			if (img_size[0] < width && img_size[1] < height)
			{
				// Example: region 700×600 and raw box 5×4 give 350×280, which fits, so scale_a is
				// 540 and the layout spans [-270,270] on its longer side.
				double scale_a = 0.9 * Math.Min(width, height);

				for (int i = 0; i < points.Count; i++)
				{
					points[i].X = points[i].X * scale_a;
					points[i].Y = points[i].Y * scale_a;
				}
				transform_scale = 1.0F;

			}
			else
			{
				// Example: height 600 and img_size 14000×7000 give h 6300 and a zoom of about
				// 0.077, clamped to [0.01,1000].
				double dt = 0.9 * height / img_size[1];
				double h = 0.9 * img_size[1];

				for (int i = 0; i < points.Count; i++)
				{
					points[i].X = points[i].X * h;
					points[i].Y = points[i].Y * h;
				}

				transform_scale = Math.Min(1000.0F, Math.Max(0.01F, (float)dt));
			}

			transform_move.X = x0 + width / 2;
			transform_move.Y = y0 + height / 2;
		}
		#region 工具
		//----------------------------------------------------------------------------
		public void Clear()
		{
			// Only Nodes and Rules are emptied; points, adjacency and paths keep their contents.
			Nodes.Clear();
			Rules.Clear();
		}

		public TupleNode Node(int i)
		{

			return Nodes[i];
		}

		/// <summary>
		/// Appends without setting Id; the caller must give it the new index.
		/// </summary>
		public void Node(TupleNode nx)
		{

			Nodes.Add(nx);
		}

		public int Token(int i)
		{
			return Nodes[i].Token;
		}
		#endregion

		/// <summary>
		/// Returns new Point2D objects, so the layout fitting inside DrawIt leaves the X and Y of
		/// Nodes unchanged.
		/// </summary>
		public List<Point2D> GetNodes()
		{
			List<Point2D> r = [];
			for (int i = 0; i < Nodes.Count; i++)
			{
				r.Add(new Point2D(Nodes[i].X, Nodes[i].Y));
			}

			return r;
		}

		public List<int> GetTokens()
		{
			List<int> r = [];
			for (int i = 0; i < Nodes.Count; i++)
			{
				r.Add(Nodes[i].Token);
			}

			return r;
		}

		public List<TupleNodeType> GetNodesType()
		{
			List<TupleNodeType> r = new();
			for (int i = 0; i < Nodes.Count; i++)
			{
				r.Add(Nodes[i].Type);
			}

			return r;
		}

		/// <summary>
		/// Collects REVERSE and GOTO edges as [From, To] pairs.
		/// </summary>
		public List<int[]> GetLoopLink()
		{
			List<int[]> r = new();

			foreach (TupleRule rx in Rules)
			{
				if (rx.Direction == TupleRuleType.REVERSE || rx.Direction == TupleRuleType.GOTO)
				{
					r.Add(new int[] { rx.From, rx.To });
				}
			}

			return r;
		}

		/// <summary>
		/// Writes coordinates back by position; r may be shorter than Nodes.
		/// </summary>
		public void SetNodes(List<Point2D> r)
		{
			for (int i = 0; i < r.Count; i++)
			{
				Nodes[i].X = r[i].X;
				Nodes[i].Y = r[i].Y;
			}
		}

		/// <summary>
		/// Each entry is [From, To, (int)Direction].
		/// </summary>
		public List<List<int>> GetRules()
		{
			List<List<int>> s = [];
			foreach (TupleRule q in Rules)
			{
				s.Add([q.From, q.To, (int)q.Direction]);
			}

			return s;
		}

		/// <summary>
		/// 1   to   From, 
		/// 16  From to
		/// 17  double direction
		/// </summary>
		/// <param name="directd"></param>
		/// <param name="sort_by_token"></param>
		/// <returns></returns>
		public List<List<int>> GetGraph(int directd, bool sort_by_token = true)
		{
			// Bit 0x10 adds From→To and bit 0x01 adds To→From, so rule 2→5 lands in g[2] or in
			// g[5]. Only directd 17 also keeps rules whose Direction is negative.
			List<List<int>> g = [];
			for (int i = 0; i < Nodes.Count; i++)
			{
				g.Add([]);
			}

			for (int i = 0; i < Rules.Count; i++)
			{
				if (directd == 17 || (int)Rules[i].Direction >= 0)
				{
					if ((directd & 0x10) != 0)
					{
						g[Rules[i].From].Add(Rules[i].To);
					}

					if ((directd & 0x01) != 0)
					{
						g[Rules[i].To].Add(Rules[i].From);
					}
				}
			}

			if (sort_by_token)
			{
				// Reorders each list of two or more successors in place by ascending Token, so
				// path searches try branches in token order.
				for (int i = 0; i < g.Count; i++)
				{
					List<int> m = g[i];
					if (m.Count >= 2)
					{
						List<Tuple<int, int>> a = [];
						for (int j = 0; j < m.Count; j++)
						{
							a.Add(new Tuple<int, int>(m[j], Nodes[m[j]].Token));
						}

						a.Sort((a, b) => Comparer<int>.Default.Compare(a.Item2, b.Item2));

						for (int j = 0; j < m.Count; j++)
						{
							m[j] = a[j].Item1;
						}
					}
				}
			}

			return g;
		}

		/// <summary>
		/// begin(0) to End, return, throw, goto nodes, get all paths 
		/// </summary>
		/// <param name="adj"></param>
		/// <returns></returns>
		public List<List<int>> GetPaths(List<List<int>> adj)
		{
			// Collects all simple paths from node 0 to every END, THROW, RETURN or GOTO node,
			// using each Id as a target index. AddRange copies the routes out before the next call
			// clears the shared result.
			List<List<int>> paths = [];
			foreach (TupleNode n in Nodes)
			{
				if (n.Type == TupleNodeType.END || n.Type == TupleNodeType.THROW || n.Type == TupleNodeType.RETURN || n.Type == TupleNodeType.GOTO)
				{
					paths.AddRange(AllPathsBetween(adj, 0, n.Id));
				}
			}

			return paths;
		}

		public List<List<int>> Get_Executable_Paths(List<List<int>> adj)
		{
			// Any GOTO node switches to random sampling instead of the exhaustive search.
			if (Nodes.Exists(t => t.Type == TupleNodeType.GOTO))
			{
				return AllPathsBetween_MonteCarlo_Method(adj);
			}

			return GetPaths(adj);
		}

		/// <summary>
		/// Marks every node that any route visits and logs how many were never visited; the result
		/// is always true.
		/// </summary>
		public bool Paths_Check(List<List<int>> paths)
		{
			var arr = new int[Nodes.Count];

			foreach (var pth in paths)
			{
				foreach (var idx in pth)
				{
					arr[idx] = 1;
				};
			};

			var sm = arr.Sum();

			if (sm < Nodes.Count)
			{
				Debug.WriteLine($"checked paths valid {Nodes.Count - sm} nodes unchecked !");
			}

			return true;
		}

		/// <summary>
		/// Returns the first rule joining a and b in either direction, and throws if there is none.
		/// </summary>
		public int RuleOf(int a, int b)
		{
			for (int i = 0; i < Rules.Count; i++)
			{
				if ((Rules[i].From == a && Rules[i].To == b) ||
					 (Rules[i].From == b && Rules[i].To == a)
				   )
				{
					return i;
				}
			}

			throw new Exception($"cann't found rule ({a}-{b})");
		}

		//----------------------------------------------------------------------------
		public void Optimization()
		{
			// Counts the rules that touch a node number.
			int __node_connect_number(int number)
			{
				int n = 0;
				foreach (TupleRule rx in Rules)
				{
					if (rx.FromNumber == number || rx.ToNumber == number)
					{
						n++;
					}
				}

				return n;
			}

			// Joins a pass-through node's incoming rule A→n to its outgoing rule n→B, giving A→B.
			// The incoming rule takes the outgoing rule's Direction if its own is DEFAULT, and the
			// outgoing rule is removed. Example: 3→7 DEFAULT and 7→9 REVERSE become 3→9 REVERSE.
			void _weld_rule(int number)
			{
				int ri1 = -1;
				for (int i = 0; i < Rules.Count; i++)
				{
					if (Rules[i].FromNumber == number)
					{
						ri1 = i;
						break;
					}
				}

				int ri2 = -1;
				for (int i = 0; i < Rules.Count; i++)
				{
					if (Rules[i].ToNumber == number)
					{
						ri2 = i;
						Rules[i].ToNumber = Rules[ri1].ToNumber;
						break;
					}
				}

				if (ri1 >= 0 && ri2 >= 0)
				{
					if (Rules[ri2].Direction == TupleRuleType.DEFAULT)
					{
						Rules[ri2].Direction = Rules[ri1].Direction;
					}

					Rules.RemoveAt(ri1);
				}
			}

			// Maps a node number back to its current index, and throws if no node has it.
			int _find_node(int number)
			{
				for (int i = 0; i < Nodes.Count; i++)
				{
					if (Nodes[i].Number == number)
					{
						return i;
					}
				}

				throw new Exception("cann't found node!");
			}

			// Gives each node a random number, and a value already drawn is not assigned again.
			// Rules carry copies of these numbers, so links survive the index shifts caused by
			// RemoveAt.
			Hashtable ht = new();
			for (int i = 0; i < Nodes.Count; i++)
			{
				int a = rnd.Next(int.MaxValue);
				if (!ht.Contains(a))
				{
					Nodes[i].Number = a;
					ht.Add(a, i);
				};
			}

			for (int i = 0; i < Rules.Count; i++)
			{
				Rules[i].FromNumber = Nodes[Rules[i].From].Number;
				Rules[i].ToNumber = Nodes[Rules[i].To].Number;
			}

			// Starts at 1, so the entry node 0 is never removed. A node with no rules, or with
			// exactly two and empty Content where one rule comes in and the other goes out, is
			// removed, and i-- revisits the slot that now holds the next node.
			for (int i = 1; i < Nodes.Count; i++)
			{
				int rc = __node_connect_number(Nodes[i].Number);
				int number = Nodes[i].Number;
				if (rc == 0 || (rc == 2 && Nodes[i].Content.Length == 0 && Rules.Exists(r => r.FromNumber == number) && Rules.Exists(r => r.ToNumber == number)))
				{
					_weld_rule(Nodes[i].Number);
					Nodes.RemoveAt(i);
					i--;
				}
			}

			// Restores the rule that Id equals position.
			for (int i = 0; i < Nodes.Count; i++)
			{
				Nodes[i].Id = i;
			}

			for (int i = 0; i < Rules.Count; i++)
			{
				Rules[i].From = _find_node(Rules[i].FromNumber);
				Rules[i].To = _find_node(Rules[i].ToNumber);
			}

		}

		//----------------------------------------------------------------------------
		List<List<int>> __paths_result = [];
		/// <summary>
		/// Enumerates every simple path from s to d by depth-first backtracking. The result is the
		/// shared field __paths_result, which is cleared on each call, so a held reference is
		/// emptied by the next call. Example: with 0→[1,2], 1→[3] and 2→[3], the paths from 0 to 3
		/// are [0,1,3] and [0,2,3].
		/// </summary>
		public List<List<int>> AllPathsBetween(List<List<int>> adj, int s, int d)
		{
			__paths_result.Clear();

			bool[] nodes_visited = new bool[adj.Count];
			List<int> path_one = [s];

			__paths_utility(adj, s, d, nodes_visited, path_one);

			return __paths_result;
		}

		private void __paths_utility(
				List<List<int>> adj,    // node -> list of neibors
				int s,                  // begin number
				int d,                  // end number
				bool[] isVisited,       // bool flags
				List<int> localPathList // localPath stack
			  )
		{
			// Reaching d stores a copy of the current stack and stops, so no path continues
			// through d.
			if (s == d)
			{
				__paths_result.Add([.. localPathList]);
				return;
			}

			// Marking before descending keeps paths free of cycles; the unmark below lets other
			// branches pass through s again.
			isVisited[s] = true;

			foreach (int node in adj[s])
			{
				if (!isVisited[node])
				{
					localPathList.Add(node);

					__paths_utility(adj, node, d, isVisited, localPathList);

					// Because visited nodes are skipped, node occurs once on the stack, so Remove
					// pops exactly this entry.
					localPathList.Remove(node);
				}
			}

			isVisited[s] = false;
		}

		/// <summary>
		/// Samples random walks from s that follow adj until a node with no successors, or until d
		/// when d &gt; 0, and keeps each distinct walk. It stops after adj.Count·1024 counted
		/// walks, or once the number of walks found reaches the sum of path_number. path_number
		/// holds, for each end node, the largest product of branch counts over walks ending there.
		/// </summary>
		public List<List<int>> AllPathsBetween_MonteCarlo_Method(List<List<int>> adj, int s = 0, int d = -1)
		{
			List<List<int>> clone(List<List<int>> src)
			{
				return src.Select(x => new List<int>(x)).ToList();
			}

			List<List<int>> result = new();

			Hashtable lst_kk = new Hashtable();

			var adk = clone(adj);

			// Clears the branch-taken marks for the next walk while keeping their shape.
			void __adk_zero()
			{
				for (int i = 0; i < adk.Count; i++)
				{
					for (int j = 0; j < adk[i].Count; j++)
					{
						adk[i][j] = 0;
					}
				}
			}

			// Multiplies the successor counts of the branching nodes on a walk. Two branch nodes
			// with 2 successors each give 4.
			int __expected_path_number(List<int> path)
			{
				int s = 1;
				foreach (var n in path)
				{
					if (adj[n].Count > 1)
					{
						s *= adj[n].Count;
					}
				}

				return s;
			}

			int c = 0;
			int[] path_number = new int[adj.Count];
			int[] t = new int[adj.Count];

			// While no walk has been recorded, the target count is 1.
			while (c < (adj.Count * 1024) && result.Count < (path_number.Sum() == 0 ? 1 : path_number.Sum()))
			{
				__adk_zero();

				List<int> path_one = new() { s };
				int i_last = s;
				t[i_last] = 1;

				while (true)
				{
					if (adj[i_last].Count == 0)
					{
						break;
					}

					if (adj[i_last].Count == 1)
					{
						path_one.Add(adj[i_last][0]);

						// The test is d > 0, so node 0 can never serve as the target.
						if (d > 0 && adj[i_last][0] == d)
						{
							break;
						}

						i_last = adj[i_last][0];
						t[i_last] = 1;
						continue;
					}
					else
					{
						int index = -1;
						// The first visit to a branch during this walk picks a random successor.
						if (adk[i_last].Sum() == 0)
						{
							index = rnd.Next(adj[i_last].Count);
						}
						else
						{
							// After that it takes the highest-index successor not yet taken during
							// this walk; if all have been taken it falls back to random.
							for (int i = 0; i < adk[i_last].Count; i++)
							{
								if (adk[i_last][i] == 0)
								{
									index = i;
								}
							}
						}

						if (index < 0)
						{
							index = rnd.Next(adj[i_last].Count);
						}

						path_one.Add(adj[i_last][index]);
						adk[i_last][index] = 1;

						if (d > 0 && adj[i_last][index] == d)
						{
							break;
						}

						i_last = adj[i_last][index];
						t[i_last] = 1;
						continue;
					}
				}

				if (path_one.Count > 1)
				{
					// Walks are deduplicated by their joined node list, for example "0,2,5".
					string key = string.Join(",", path_one.ToArray());
					if (!lst_kk.ContainsKey(key))
					{
						lst_kk.Add(key, 1);
						result.Add(path_one);
					}

					// Raises the estimate for the walk's final node to this walk's branch product.
					path_number[path_one.Last()] = Math.Max(path_number[path_one.Last()], __expected_path_number(path_one));

					c++;
				}
			}

			return result;
		}
	}
}
