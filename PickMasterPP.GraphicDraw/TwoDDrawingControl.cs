/*
 * Shows a container layout's item areas as 2D shapes in a WinForms control and lets the user
 * select, drag, align, rotate, mirror, copy, paste, reorder and delete them, then writes the
 * result back to the layout. UpdateView calls UpdateToInternalData, which turns
 * CurrentLayout.ItemAreas (metres) into m_allShapes (millimetres) and picks a zoom that fits the
 * pattern base. Each paint builds a scale-and-translate transform, keeps a copy in convertMatrix
 * and draws. The mouse handlers use the inverse of that matrix to map pixels back to millimetres,
 * so a paint must happen before mouse input maps correctly. Editing commands snapshot m_allShapes
 * before and after into the undo stack, which UpdateView creates, so UpdateView must run before
 * any edit. ApplyPatternLayoutChanges rebuilds the layout's item areas from the shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using PickMasterPP.DataLayer;
using ABB.Robotics.Math;
using PickMasterPP.Common;
using System.ComponentModel;

namespace PickMasterPP.GraphicDraw {
	/// <summary>
	/// Layout data is in metres and shape geometry is in millimetres; every conversion in this
	/// class multiplies or divides by 1000.
	/// </summary>
	public class TwoDDrawingControl : UserControl {
		/// <summary>
		/// Screen pixels per millimetre. UpdateToInternalData sets it to fit the pattern base, and
		/// the wheel and RotSelectPlaceGroup change it by 5% per step.
		/// </summary>
		double m_zoom = 1;

		#region private fields

		/// <summary>
		/// Background and axis frame of the layout. Its Size is kept in metres and is multiplied by
		/// 1000 wherever it is drawn or compared with shape coordinates.
		/// </summary>
		Container m_currentContainerShape;
		/// <summary>
		/// Live shapes in list order. Later entries are drawn later and win hit tests, because
		/// SelectItem scans from the end. Undo and Redo replace the list instance, not its
		/// contents.
		/// </summary>
		List<BaseShape> m_allShapes;
		/// <summary>
		/// Set by UpdateView. It shifts the drawing origin in PaintDraw and moves the container
		/// background in Draw.
		/// </summary>
		bool m_origoInCenter;
		bool m_IsTransparent;
		bool m_ReadOnly;
		int m_Rot = 0;
		/// <summary>
		/// Object that the Add menu item falls back to when no shape is selected.
		/// </summary>
		BaseObject m_selectedObject = null;
		/// <summary>
		/// Drag copies of the selected shapes, made on mouse down. Each has RefShape set to its
		/// source, moves with the mouse and is written back to the source on mouse up.
		/// </summary>
		List<BaseShape> m_currentSelectShapeCopy;
		public static float _2DrotAngle =0;

		/// <summary>
		/// Transform of the most recent paint. Until the first paint it is the identity, so pixel
		/// and millimetre coordinates coincide.
		/// </summary>
		System.Drawing.Drawing2D.Matrix convertMatrix = new System.Drawing.Drawing2D.Matrix();
		/// <summary>
		/// Last pixel position seen by the mouse handlers. It is the base for incremental drag
		/// deltas.
		/// </summary>
		PointF m_currentMousePoint;
		/// <summary>
		/// Press point in millimetres, used for the hit test that decides whether a rubber band
		/// starts.
		/// </summary>
		PointF m_mouseDownPointTransformed = new PointF(0, 0);
		/// <summary>
		/// Press point in pixels, used for the click-versus-drag thresholds in MouseMove and
		/// MouseUp.
		/// </summary>
		PointF m_mouseDownPoint = new PointF(0, 0);
		bool m_showOrder = true;
		/// <summary>
		/// Rubber-band state: the flag is on while a left drag that began on empty space is active.
		/// ScopeMousePoint is its anchor and ScopeRect its current rectangle, both in millimetres.
		/// </summary>
		bool IsScopeSelcet = false;
		PointF ScopeMousePoint;
		RectangleF ScopeRect = new RectangleF();
		private Keys m_movingShapesKeyUpKey = Keys.XButton1;
		/// <summary>
		/// Each entry holds full before and after snapshots of m_allShapes. UpdateView creates both
		/// stacks and any edit uses them, so editing before UpdateView has no stack to push to.
		/// </summary>
		Stack<ActionStruct> UndoList;
		Stack<ActionStruct> RedoList;
		ContainerLayout m_currentLayout;
		/// <summary>
		/// Margins are read from ContainerMargin in metres. The right and top borders are stored in
		/// millimetres.
		/// </summary>
		float m_layoutMarginX;
		float m_layoutMarginY;
		float m_layoutRightBorder;
		float m_layoutTopBorder;
		/// <summary>
		/// Running insertion offset in millimetres for new boxes and cylinders. UpdateItemOffsets
		/// advances it and Remove resets it.
		/// </summary>
		float m_AccMoveOffsetX;
		float m_AccMoveOffsetY;
		/// <summary>
		/// Font for the frame labels. DrawFrame disposes it and creates it again on every paint
		/// because its size depends on m_zoom.
		/// </summary>
		Font m_frameFont;
		#endregion

		/// <summary>
		/// InitializeComponent wires the paint, size, key and mouse handlers. The wheel handler is
		/// attached here instead.
		/// </summary>
		public TwoDDrawingControl() {
			InitializeComponent();
			// Double buffering paints off-screen first, so the frequent Invalidate calls during
			// drags do not flicker.
			this.DoubleBuffered = true;
			m_allShapes = new List<BaseShape>();
			this.MouseWheel += new MouseEventHandler(TwoDDrawingControl_MouseWheel);
			m_currentSelectShapeCopy = new List<BaseShape>();
			this.ClipBoardList = new List<BaseShape>();
		}

		/// <summary>
		/// Detaches input so the control only displays. Paint and SizeChanged stay attached, and
		/// the context menu remains unless ReadOnly is set.
		/// </summary>
		public void RemoveKeyAndMouseEvents() {
			this.KeyDown -= TwoDDrawingControl_KeyDown;
			this.KeyUp -= TwoDDrawingControl_KeyUp;
			this.MouseDown -= TwoDDrawingControl_MouseDown;
			this.MouseMove -= TwoDDrawingControl_MouseMove;
			this.MouseUp -= TwoDDrawingControl_MouseUp;
			this.MouseWheel -= TwoDDrawingControl_MouseWheel;
		}

		void ClearEnvironmet() {
			m_allShapes = new List<BaseShape>();
		}

		/// <summary>
		/// Scale is applied before the translations, so the translations are given in unscaled
		/// millimetre units and are divided by m_zoom. The resulting transform is kept in
		/// convertMatrix so mouse handlers can map screen pixels back to layout millimetres.
		/// </summary>
		void PaintDraw(Graphics g, int width, int height) {
			// Without a layout nothing is drawn and convertMatrix keeps its previous value.
			if (this.CurrentLayout == null) {
				return;
			}
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
			g.ScaleTransform((float)m_zoom, (float)m_zoom);
			if (m_origoInCenter) {
				// Moves the origin by half the control width and minus half its height in
				// millimetres, matching the background that Draw places at minus half width and
				// plus half height.
				g.TranslateTransform((float)(width / m_zoom / 2), (float)(-height / m_zoom / 2));
			}
			// Centres the container in the control. Example: 606 px wide at zoom 0.45 gives a
			// centre of 673.3 mm, and a container centre of 0.6 m (600 mm) gives an x translation
			// of 73.3 mm.
			PointF centerScreenPoint = new PointF((float)(width / m_zoom)/2, (float)(height / m_zoom / 2));
			PointF translatePoint1 = new PointF(centerScreenPoint.X - CurrentLayout.ContainerCenterPoint().X*1000, centerScreenPoint.Y - CurrentLayout.ContainerCenterPoint().Y*1000);
			g.TranslateTransform(translatePoint1.X, translatePoint1.Y);
			// Graphics.Transform returns a copy, so convertMatrix stays valid after this Graphics
			// object is gone.
			convertMatrix = g.Transform;
			Draw(g);
		}

		/// <summary>
		/// Rebuilds m_allShapes from the layout's ItemAreas. The list is cleared first, so a null
		/// layout leaves it empty while m_currentContainerShape keeps its previous shape.
		/// </summary>
		public void UpdateToInternalData() {
			m_allShapes.Clear();
			if (m_currentLayout == null) {
				return;
			}
			// The container is created with its size in metres. TrianglePoint is in millimetres,
			// at the far corner given by the layout Size.
			m_currentContainerShape = GenerateOneContainer(m_currentLayout.PatternBase.x, m_currentLayout.PatternBase.y);
			m_currentContainerShape.TrianglePoint = new PointF((float)CurrentLayout.Size.x * 1000, (float)CurrentLayout.Size.y * 1000);
			m_currentContainerShape.GeneratePathAndRegion();

			for (int i = 0; i < CurrentLayout.ItemAreas.Count; i++) {
				ItemArea item = CurrentLayout.ItemAreas[i];

				// Box and Nest both become Box shapes. Cylinders become Cylinder shapes, container
				// areas become ContainerBox shapes, and any other type adds nothing.
				switch (item.Item.ItemType) {
					case eItemType.Box:
					case eItemType.Nest:
						Box box = new Box(item.Item, item.Order);
						box.ItemType = item.Item.ItemType;
						box.Accepted = item.Accepted;
						box.PatternBase = new SizeF((float)CurrentLayout.PatternBase.x, (float)CurrentLayout.PatternBase.y);
						box.ItemMargin = new SizeF((float)item.Item.ItemMargin.x, (float)item.Item.ItemMargin.y);
						// The four stored corners are converted from metres to millimetres.
						box.CurrentRect.p0 = new PointF((float)(item.P0.x * 1000), (float)(item.P0.y * 1000));
						box.CurrentRect.p1 = new PointF((float)(item.P1.x * 1000), (float)(item.P1.y * 1000));
						box.CurrentRect.p2 = new PointF((float)(item.P2.x * 1000), (float)(item.P2.y * 1000));
						box.CurrentRect.p3 = new PointF((float)(item.P3.x * 1000), (float)(item.P3.y * 1000));
						box.ItemFacing = item.Item.FacingData;
						// Flip runs before GeneratePath for every shape type here.
						// ApplyPatternLayoutChanges applies BasicMath.YFlipPoint when it writes
						// corners back.
						box.Flip();
						box.GeneratePath();
						m_allShapes.Add(box);
						// Stored rotation is in radians. It is shown in degrees with the sign
						// reversed, and ApplyPatternLayoutChanges reverses both again.
						box.RotAngle = -(float)Helper.ConvertFromRadToAngle(item.Rot);
						box.PosZ = (float)(item.P0.z * 1000);
						break;
					case eItemType.Container:
						// Container areas look up their pattern by ContainerPatternId. If the
						// pattern is missing, the area is logged and the continue skips to the
						// next area, not just out of the switch.
						ContainerPattern pattern = PPProject.Project.Patterns[item.ContainerPatternId];
						if (pattern == null) {
							Helper.OutputLogDebug("Container pattern not found for item area");
							continue;
						}
						ContainerBox cbox = new ContainerBox(pattern, item.Order);
						cbox.ItemType = item.Item.ItemType;
						cbox.Accepted = item.Accepted;
						cbox.PatternBase = new SizeF((float)CurrentLayout.PatternBase.x, (float)CurrentLayout.PatternBase.y);
						cbox.ItemMargin = new SizeF((float)item.Item.ItemMargin.x, (float)item.Item.ItemMargin.y);
						cbox.CurrentRect.p0 = new PointF((float)(item.P0.x * 1000), (float)(item.P0.y * 1000));
						cbox.CurrentRect.p1 = new PointF((float)(item.P1.x * 1000), (float)(item.P1.y * 1000));
						cbox.CurrentRect.p2 = new PointF((float)(item.P2.x * 1000), (float)(item.P2.y * 1000));
						cbox.CurrentRect.p3 = new PointF((float)(item.P3.x * 1000), (float)(item.P3.y * 1000));
						cbox.ItemFacing = item.Item.FacingData;
						cbox.Flip();
						cbox.GeneratePath();
						m_allShapes.Add(cbox);
						cbox.RotAngle = -(float)Helper.ConvertFromRadToAngle(item.Rot);
						cbox.PosZ = (float)(item.P0.z * 1000);
						break;
					case eItemType.Cylinder:
						// The cylinder centre is P0 in millimetres and its radius is Size.x in
						// millimetres, matching Add(Item). The constructor gets the raw negated
						// radians, and RotAngle is set in degrees after the path is built.
						Cylinder cylinder = new Cylinder(item.Item, (float)(item.P0.x * 1000), (float)(item.P0.y * 1000), (float)(item.Item.Size.x * 1000), (float)-item.Rot, item.Order);
						cylinder.ItemType = item.Item.ItemType;
						cylinder.Accepted = item.Accepted;
						cylinder.PatternBase = new SizeF((float)CurrentLayout.PatternBase.x, (float)CurrentLayout.PatternBase.y);
						cylinder.ItemMargin = new SizeF((float)item.Item.ItemMargin.x, (float)item.Item.ItemMargin.y);
						cylinder.Flip();
						cylinder.GeneratePath();
						m_allShapes.Add(cylinder);
						cylinder.RotAngle = -(float)Helper.ConvertFromRadToAngle(item.Rot);
						cylinder.PosZ = (float)(item.P0.z * 1000);
						break;
					default:
						break;
				}

			}
			// Auto zoom fits the pattern base into the control with a 10% margin. Example:
			// PatternBase 1.2 m wide in a 606 px control gives a ratio of 1200/600 = 2, so m_zoom =
			// 0.5 * 0.9 = 0.45.
			m_zoom = CalRatio(Width, Height);//auto zoom
			m_zoom = (1 / m_zoom) * 9 / 10;
		}

		/// <summary>
		/// Millimetres per pixel needed in each direction, with 6 px taken off for a border; the
		/// larger ratio is used so both directions fit. Example: a 1.2 × 0.8 m base in 606 × 306 px
		/// gives 2 and 2.67, so 2.67 is used and m_zoom becomes 0.9 / 2.67 ≈ 0.34.
		/// </summary>
		double CalRatio(int width, int height) {
			double rw = (m_currentLayout.PatternBase.x * 1000) / (width - 6);
			double rh = (m_currentLayout.PatternBase.y * 1000) / (height - 6);
			return Math.Max(rw, rh);
		}


		/// <summary>
		/// Read-only controls get no context menu, so the edit commands are reachable only through
		/// the public methods and keys.
		/// </summary>
		private void SetMenu() {
			if (m_ReadOnly) {
				this.ContextMenuStrip = null;
			} else {
				this.ContextMenuStrip = _cmsPatternMenu;
			}
		}

		/// <summary>
		/// Paints in layers, each over the one before: container background, unselected shapes,
		/// selected shapes, drag copies, rubber band, axis frame, pick-order numbers, then names.
		/// </summary>
		void Draw(Graphics g) {

			if (m_currentContainerShape != null) {
				if (m_origoInCenter) {
					// With the origin in the centre, the background starts at minus half the width
					// and plus half the height in millimetres.
					PointF shapePos = new PointF(-m_currentContainerShape.Size.Width * 1000 / 2, m_currentContainerShape.Size.Height * 1000 / 2);
					g.FillRectangle(new SolidBrush(Color.LightBlue), new RectangleF(shapePos, new SizeF(m_currentContainerShape.Size.Width * 1000, m_currentContainerShape.Size.Height * 1000)));
				} else {
					g.FillRectangle(new SolidBrush(Color.LightBlue), new RectangleF(m_currentContainerShape.LocPoint, new SizeF(m_currentContainerShape.Size.Width * 1000, m_currentContainerShape.Size.Height * 1000)));
				}
			}
			// Clears IsOverlap on every shape before each paint.
			CheckToUpdateOverlap();
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect == false) {
					m_allShapes[i].Draw(g);
				}
			}
			for (int j = 0; j < m_allShapes.Count; j++) {
				if (m_allShapes[j].IsSelect == true) {
					m_allShapes[j].Draw(g);
				}
			}

			for (int k = 0; k < m_currentSelectShapeCopy.Count; k++) {
				m_currentSelectShapeCopy[k].Draw(g);
			}

			if (IsScopeSelcet) {
				g.FillRectangle(DrawingFactor.ScopeSelectBrush, ScopeRect);
			}

			DrawFrame(g);
			if (ShowOrder) {
				for (int l = 0; l < m_allShapes.Count; l++) {
					m_allShapes[l].DrawOrder(g);
				}
			}
			// The name overlay follows a project-wide setting that is read on every paint.
			if (PPProject.Project.LastEditedInfo.ShowItemsNamesInLayouts == true) {
				for (int n = 0; n < m_allShapes.Count; n++) {
					m_allShapes[n].DrawName(g);
				}
			}
		}

		#region Event Handlers

		/// <summary>
		/// A right press returns before any selection change, so the context menu acts on the
		/// existing selection.
		/// </summary>
		private void TwoDDrawingControl_MouseDown(object sender, MouseEventArgs e) {
			if (m_ReadOnly) {
				return;
			}
			if (e.Button == MouseButtons.Right) {
				return;
			}

			PointF p = new PointF(e.X, e.Y);
			m_currentMousePoint = p;
			m_mouseDownPoint = p;

			// convertMatrix maps millimetres to pixels, so its inverse maps the pixel press point
			// into layout millimetres.
			PointF[] transformedPoint = { p };
			convertMatrix.Invert();
			convertMatrix.TransformPoints(transformedPoint);
			// Inverted back, so that an event before the next paint maps the same way.
			convertMatrix.Invert();
			m_mouseDownPointTransformed = transformedPoint[0];

			// Old drag copies are dropped first. SelectItem then clones whatever ends up selected.
			m_currentSelectShapeCopy.Clear();
			SelectItem(transformedPoint);
			// A left press on no shape starts the rubber band at the press point.
			IsScopeSelcet = e.Button == MouseButtons.Left && !m_allShapes.Exists(s => s.PointInShape(m_mouseDownPointTransformed.X, m_mouseDownPointTransformed.Y));
			// The rubber band is anchored at the press point in millimetres even when no band
			// starts; MouseMove only reads it while IsScopeSelcet is set.
			ScopeMousePoint = m_mouseDownPointTransformed;
		}

		private void TwoDDrawingControl_MouseMove(object sender, MouseEventArgs e) {
			if (m_ReadOnly) {
				return;
			}
			// With nothing selected and no rubber band there is nothing to drag.
			if (SelectCount == 0 && IsScopeSelcet == false) {
				return;
			}
			// Only left-button drags move copies or grow the band.
			if (e.Button != MouseButtons.Left) {
				return;
			}

			// The pixel delta since the last move is divided by m_zoom to convert it to millimetres.
			// Example: 9 px at m_zoom 0.45 gives a 20 mm move.
			PointF ptRel = new PointF(e.X - m_currentMousePoint.X, e.Y - m_currentMousePoint.Y);
			PointF ptRelMm = new PointF((float)(ptRel.X / m_zoom), (float)(ptRel.Y / m_zoom));
			// Only the copies move. The real shapes stay where they were until MouseUp writes the
			// copies back.
			for (int i = 0; i < m_currentSelectShapeCopy.Count; i++) {
				m_currentSelectShapeCopy[i].Offset(ptRelMm);
			}
			if (IsScopeSelcet == true) {
				PointF tempMinPoint = new PointF();

				// The current pixel point is mapped to millimetres the same way as in MouseDown,
				// and the matrix is inverted back afterwards.
				PointF currentMousePoint = new PointF(e.X, e.Y);
				PointF scopeCurrentPoint = new PointF(0, 0);
				PointF[] transformedPoint = { currentMousePoint };
				convertMatrix.Invert();
				convertMatrix.TransformPoints(transformedPoint);
				convertMatrix.Invert();
				scopeCurrentPoint = transformedPoint[0];

				// The band is not updated until the pointer has moved more than 3 px from the
				// press point, so a slightly shaky click does not select by band.
				if (Math.Abs(e.X - m_mouseDownPoint.X) > 3 || Math.Abs(e.Y - m_mouseDownPoint.Y) > 3) {
					tempMinPoint.X = Math.Min(scopeCurrentPoint.X, ScopeMousePoint.X);
					tempMinPoint.Y = Math.Min(scopeCurrentPoint.Y, ScopeMousePoint.Y);
					// The rectangle spans the anchor and the current point in either direction.
					// Example: anchor (100, 50) and current point (40, 80) give a rectangle at
					// (40, 50) sized 60 × 30.
					ScopeRect = new RectangleF(tempMinPoint, new SizeF(Math.Abs(scopeCurrentPoint.X - ScopeMousePoint.X), Math.Abs(scopeCurrentPoint.Y - ScopeMousePoint.Y)));
					// The selection is recomputed from the band on every move, so shapes leave it
					// again when the band shrinks.
					for (int i = 0; i < m_allShapes.Count; i++) {
						if (m_allShapes[i].Intersects(ScopeRect) == true) {
							m_allShapes[i].IsSelect = true;
						} else {
							m_allShapes[i].IsSelect = false;
						}
					}
				}
			}

			// Storing the point after each move keeps the next delta incremental rather than
			// measured from the press.
			m_currentMousePoint = new PointF(e.X, e.Y);
			this.Invalidate();
		}

		private void TwoDDrawingControl_MouseWheel(object sender, MouseEventArgs e) {
			// Each notch multiplies or divides the zoom by 1.05. Example: 0.45 becomes 0.4725
			// going in and about 0.4286 going out.
			if (e.Delta > 0) {
				m_zoom *= 105.0 / 100;
			} else {
				m_zoom /= 105.0 / 100;
			}

			this.Invalidate();
		}

		/// <summary>
		/// A press and release within 2 px counts as a click and discards the drag copies. Anything
		/// larger with drag copies writes them back to their source shapes and records one undo
		/// step; a right click or a rubber band has no copies and records nothing.
		/// </summary>
		private void TwoDDrawingControl_MouseUp(object sender, MouseEventArgs e) {
			// A rubber band ends on any release, even in read-only mode. The anchor and rectangle
			// are reset only when a SelectChange handler is attached.
			if (IsScopeSelcet == true) {
				IsScopeSelcet = false;
				if (SelectChange != null) {
					SelectChange(0, 0, 0);
					ScopeMousePoint = new PointF(0, 0);
					ScopeRect = new RectangleF(0, 0, 1, 1);
				}
			}
			if (m_ReadOnly) {
				return;
			}
			
			// A release within 2 px of the press counts as a click. The copies are dropped and the
			// shapes stay where they were.
			if (Math.Abs(m_mouseDownPoint.X - e.X) < 2 && Math.Abs(m_mouseDownPoint.Y - e.Y) < 2)  {
				m_currentSelectShapeCopy.Clear();
				m_mouseDownPoint = new PointF(0, 0);
			} else if (m_currentSelectShapeCopy.Count > 0) {
				ActionStruct actionStruct = new ActionStruct();
				actionStruct.ActionName = "Distribute";
				// The before snapshot is taken while the real shapes are still unmoved. UpdateData
				// then writes the copies back, and the after snapshot records the moved state.
				actionStruct.BeforeActionShapes = this.CloneShapes();

				this.UpdateData();
				m_currentSelectShapeCopy.Clear();

				actionStruct.AfterActionShapes = this.CloneShapes();
				PushUndoList(actionStruct);

				float x = 0.0f, y = 0.0f, z = 0.0f;
				// Listeners receive the new reference point of the moved selection.
				GetSelectedItemCenterPoint(ref x, ref y, ref z);
				if (PositionChange != null) {
					PositionChange(x, y, z);
				}
			}
			this.Invalidate();
		}

		/// <summary>
		/// Resizing only repaints. The zoom stays as it was until UpdateToInternalData runs again.
		/// </summary>
		private void TwoDDrawingControl_SizeChanged(object sender, EventArgs e) {
			this.Invalidate();
		}

		private void TwoDDrawingControl_Paint(object sender, PaintEventArgs e) {
			PaintDraw(e.Graphics, Width, Height);
		}

		#region Keyboard Event
		/// <summary>
		/// Passes menu shortcuts through the same key handler, with a null sender.
		/// </summary>
		public void SendKeyDownMessage(KeyEventArgs e) {// For menu shortcut usage
			TwoDDrawingControl_KeyDown(null, e);
		}
		/// <summary>
		/// Ctrl+C, Ctrl+V, Ctrl+A, Ctrl+Z and Ctrl+Y run their commands and Delete removes the
		/// selection. Any other Ctrl key goes to MoveShapes, which acts only on arrows.
		/// </summary>
		private void TwoDDrawingControl_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.C && e.Control) {
				Copy();
			} else if (e.KeyCode == Keys.V && e.Control) {
				Paste();
			} else if (e.KeyCode == Keys.Delete) {
				Remove();
			} else if (e.Control && e.KeyCode == Keys.A) {
				SelectAll(true);
			} else if (e.Control && e.KeyCode == Keys.Z) {
				Undo();
			} else if (e.Control && e.KeyCode == Keys.Y) {
				Redo();
			} else if (e.Control) {
				MoveShapes(e.KeyCode);
			}
		}

		/// <summary>
		/// The released key is recorded only while something is selected.
		/// </summary>
		private void TwoDDrawingControl_KeyUp(object sender, KeyEventArgs e) {
			if (this.SelectedShapes().Count == 0) return;
			this.m_movingShapesKeyUpKey = e.KeyCode;
		}

		#endregion
		#endregion

		/// <summary>
		/// Builds the container at the origin with its size in metres and generates its outline.
		/// </summary>
		Container GenerateOneContainer(double xsize, double ysize) {
			Container cShape = new Container();

			cShape.LocPoint = new PointF(0, 0);
			cShape.Size = new SizeF((float)(xsize), (float)(ysize));
			cShape.GeneratePathAndRegion();
			return cShape;
		}

		/// <summary>
		/// Horizontal extent of all shapes in millimetres. With no shapes the sentinels remain, so
		/// mostLeft is float.MaxValue and mostRight is float.MinValue.
		/// </summary>
		float GetHorizontalWidth(ref float mostLeft, ref float mostRight) {
			float left = float.MaxValue;
			float right = float.MinValue;
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].Left < left) {
					left = m_allShapes[i].Left;
				}
				if (m_allShapes[i].Right > right) {
					right = m_allShapes[i].Right;
				}
			}
			mostLeft = left;
			mostRight = right;
			return right - left;
		}

		/// <summary>
		/// Maps a pixel point to millimetres and also records it as the last mouse point. Unlike
		/// the mouse handlers it leaves convertMatrix inverted, and the next paint replaces the
		/// matrix.
		/// </summary>
		PointF ConvertFromScreenToReal(float x, float y) {
			PointF p = new PointF(x, y);
			m_currentMousePoint = p;

			PointF[] transformedPoint = { p };
			convertMatrix.Invert();
			convertMatrix.TransformPoints(transformedPoint);
			return transformedPoint[0];
		}

		/// <summary>
		/// filling selected shape
		/// </summary>
		/// <param name="ps"></param>
		void SelectItem(PointF[] ps) {

			// Only Ctrl on its own counts as additive selection; Ctrl+Shift takes the plain path.
			if (Control.ModifierKeys != Keys.Control) {
				// Pressing on a shape that is both selected and the reference keeps the whole
				// selection, so a multi-selection can be dragged as a group.
				bool currentlySelectedClicked = false;
				for (int i = 0; i < m_allShapes.Count; i++) {// if there are selected by key ctrl please don't remove selection
					if (m_allShapes[i].PointInShape(ps[0].X, ps[0].Y) && m_allShapes[i].IsSelect && m_allShapes[i].IsRefSelect) {
						currentlySelectedClicked = true;
						break;
					}
				}
				if (!currentlySelectedClicked) {
					SelectAll(false);
					bool found = false;
					// Scans from the end so the topmost shape under the point wins. It alone
					// becomes selected and the reference, and every other shape loses both flags.
					for (int j = m_allShapes.Count - 1; j >= 0; j--) {
						if (m_allShapes[j].PointInShape(ps[0].X, ps[0].Y)) {
							if (!found) {
								m_allShapes[j].IsSelect = true;
								m_allShapes[j].IsRefSelect = true;
								found = true;
							} else {
								m_allShapes[j].IsSelect = false;
								m_allShapes[j].IsRefSelect = false;
							}
						} else {
							m_allShapes[j].IsSelect = false;
							m_allShapes[j].IsRefSelect = false;
						}
					}
				}
			} else {//if pressing ctrl
				// With Ctrl, the topmost hit becomes selected and the reference. Shapes already
				// selected stay selected, so Ctrl-clicking a selected shape does not deselect it,
				// and every other shape loses the reference flag.
				bool found = false;
				for (int i = m_allShapes.Count - 1; i >= 0; i--) {
					if (m_allShapes[i].IsSelect == false) {
						if (m_allShapes[i].PointInShape(ps[0].X, ps[0].Y)) {
							if (found == false) {
								m_allShapes[i].IsSelect = true;
								m_allShapes[i].IsRefSelect = true;
								found = true;
							} else {
								m_allShapes[i].IsRefSelect = false;
							}
						} else {
							m_allShapes[i].IsRefSelect = false;
						}
					} else {// if shape is selected
						m_allShapes[i].IsRefSelect = false;
						if (m_allShapes[i].PointInShape(ps[0].X, ps[0].Y)) {
							if (found == false) {
								m_allShapes[i].IsSelect = true;
								m_allShapes[i].IsRefSelect = true;
								found = true;
							} else {
								m_allShapes[i].IsSelect = true;
								m_allShapes[i].IsRefSelect = false;
							}
						}
					}
				}
			}

			// Every selected shape gets a drag copy, including shapes selected before this press.
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect == true) {
					CloneOneShape(m_allShapes[i]);
				}
			}
			this.Invalidate();

			// Listeners receive the reference point of the new selection, or 0,0,0 when nothing is
			// selected.
			float x = 0.0f, y = 0.0f, z = 0.0f;
			GetSelectedItemCenterPoint(ref x, ref y, ref z);
			if (SelectChange != null) {
				SelectChange(x, y, z);
			}
		}

		/// <summary>
		/// The RefShape link is what UpdateData and CheckOutBorder use to write a copy's state back
		/// to its source.
		/// </summary>
		void CloneOneShape(BaseShape bs1) {
			BaseShape bs2 = bs1.Clone();
			bs2.RefShape = bs1;
			this.m_currentSelectShapeCopy.Add(bs2);
		}

		#region public properties

		public ContainerLayout CurrentLayout {
			get {
				return m_currentLayout;
			}
			set {
				m_currentLayout = value;
			}
		}

		/// <summary>
		/// Setting ShowOrder repaints at once so the order numbers appear or disappear.
		/// </summary>
		public bool ShowOrder {
			get {
				return m_showOrder;
			}
			set {
				m_showOrder = value;
				this.Invalidate();
			}
		}

		public eLayoutType LayoutType { get; set; }

		public double TCPXOffset { get; set; }

		public double TCPYOffset { get; set; }

		public double TCPAngleOffset { get; set; }

		/// <summary>
		/// Diagonal step in millimetres for new nests and container patterns. It grows by 10 per
		/// add and returns to 0 once the point (AccMove, AccMove) leaves the container.
		/// </summary>
		public int AccMove { get; set; }

		/// <summary>
		/// The live shape list gets clones of the snapshot, so later edits leave the history as it is.
		/// </summary>
		public void Undo() {
			if (UndoList.Count > 0) {
				ActionStruct action = UndoList.Pop();
				// The undone action moves to the redo stack, and m_allShapes becomes clones of its
				// before snapshot.
				RedoList.Push(action);
				m_allShapes = action.BeforeActionShapes.Select(shape => shape.Clone()).ToList();
				this.SelectedShapes().Clear();
				this.Invalidate();
				// ItemCountChange gets 0,0,0 because no selection point is computed after the
				// restore.
				if (ItemCountChange != null) {
					ItemCountChange(0, 0, 0);
				}
			}
		}

		/// <summary>
		/// Mirrors Undo: the action moves back to the undo stack and m_allShapes becomes clones of
		/// its after snapshot.
		/// </summary>
		public void Redo() {
			if (RedoList.Count > 0) {
				ActionStruct action = RedoList.Pop();
				UndoList.Push(action);
				m_allShapes = action.AfterActionShapes.Select(shape => shape.Clone()).ToList();
				this.SelectedShapes().Clear();

				if (ItemCountChange != null) {
					ItemCountChange(0, 0, 0);
				}
				this.Invalidate();
			}
		}

		/// <summary>
		/// Each event passes the x, y, z reference point from GetSelectedItemCenterPoint, in
		/// millimetres.
		/// </summary>
		public event SelectChangetHandler SelectChange;
		public event ItemCountChangeHandler ItemCountChange;
		public event ItemPositionChangeHandler PositionChange;

		public bool IsTransparent {
			get { return m_IsTransparent; }
			set { m_IsTransparent = value; }
		}

		/// <summary>
		/// The setter also shows or hides the context menu. The mouse handlers check the flag on
		/// every event.
		/// </summary>
		public bool ReadOnly {
			get { return m_ReadOnly; }
			set {
				m_ReadOnly = value;
				SetMenu();
			}
		}

		public int Rot {
			get { return m_Rot; }
			set { m_Rot = value; }
		}

		/// <summary>
		/// Top and Bottom are handled through the shapes' Bottom and Top values in Align, because
		/// shape y grows downward on screen.
		/// </summary>
		public enum AlignType {
			Left, Center, Right, Top, Middle, Bottom
		}

		public delegate void SelectChangetHandler(float x, float y, float z);
		public delegate void ItemCountChangeHandler(float x, float y, float z);
		public delegate void BatchFullHandler();
		public delegate void ItemPositionChangeHandler(float x, float y, float z);

		public BaseObject SelectedObject {
			get { return m_selectedObject; }
			set { m_selectedObject = value; }
		}
		#endregion

		/// <summary>
		/// Order matters: the origin flag is set first, then the shapes are rebuilt, the margins
		/// are read, and the undo history starts over. Example: a 1.2 m base with a 0.05 m margin
		/// gives a right border of 1150 mm.
		/// </summary>
		public void UpdateView(bool origoInCenter) {
			this.m_origoInCenter = origoInCenter;
			this.UpdateToInternalData();

			if (this.m_currentLayout != null) {
				m_layoutMarginX = (float)m_currentLayout.ContainerMargin.u;
				m_layoutMarginY = (float)m_currentLayout.ContainerMargin.v;
				m_layoutRightBorder = (float)((m_currentLayout.PatternBase.x - m_layoutMarginX) * 1000);
				m_layoutTopBorder = (float)((m_currentLayout.PatternBase.y - m_layoutMarginY) * 1000);
			}
			UndoList = new Stack<ActionStruct>();
			RedoList = new Stack<ActionStruct>();
			this.Invalidate();
		}

		#region Utilities

		/// <summary>
		/// x is inside on [0, width) and y on [0, height], both in millimetres. It needs
		/// m_currentContainerShape, which UpdateToInternalData creates.
		/// </summary>
		private bool IsInside(float x, float y) {// check if point outside boundary or not
			float containerWidth = m_currentContainerShape.Size.Width * 1000;
			float containerLength = m_currentContainerShape.Size.Height * 1000;
			bool inside = true;
			if (x < 0 || x >= containerWidth) {
				inside = false;
			}
			if (y < 0 || y > containerLength) {
				inside = false;
			}
			return inside;
		}

		/// <summary>
		/// Advances the insertion point one item to the right and wraps to a new row when the next
		/// item would cross the right edge. Example: with 300 mm items in a 1000 mm container,
		/// items go at x 0, 300, 600 and 900, and then the offset wraps to x 0 on the next row.
		/// </summary>
		private void UpdateItemOffsets(float itemSizeX, float itemSizeY) {
			if (!IsInside(itemSizeX + m_AccMoveOffsetX, 0)) {
				m_AccMoveOffsetX = 0f;
				m_AccMoveOffsetY += itemSizeY;
			} else {
				m_AccMoveOffsetX += itemSizeX;
			}
			// When the next row would fall below the container, the insertion point goes back to
			// the corner.
			if (!IsInside(0, itemSizeY + m_AccMoveOffsetY)) {
				m_AccMoveOffsetX = 0;
				m_AccMoveOffsetY = 0;
			}
		}

		/// <summary>
		/// Adds one shape for the item, selected, with pick order Count + 1, and leaves any
		/// existing selection as it is. Every path fires the three events and pushes an undo step,
		/// even for item types that add no shape.
		/// </summary>
		public void Add(Item item) {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Add Item";
			action.BeforeActionShapes = CloneShapes();

			BaseShape newShape = null;
			float xsize, ysize, coreXsize, coreYsize;
			xsize = (float)(item.Size.x * 1000);
			ysize = (float)(item.Size.y * 1000);
			coreXsize = (float)(item.CoreSize.x * 1000);
			coreYsize = (float)(item.CoreSize.y * 1000);
			if (item.ItemType == eItemType.Box) {
				// Boxes are placed at the running offset with their full size, while the offset
				// advances by the core size.
				float offsetX = m_AccMoveOffsetX;
				float offsetY = m_AccMoveOffsetY;

				Box box = new Box(item, m_allShapes.Count + 1);
				box.PatternBase = new SizeF((float)CurrentLayout.PatternBase.x, (float)CurrentLayout.PatternBase.y);
				box.CurrentRect = new Rect(offsetX, offsetY, xsize, ysize);
				box.Flip();
				box.CurrentRect.IsDrawTriangle = true;
				box.Item = item;
				newShape = box;

				UpdateItemOffsets(coreXsize, coreYsize);
			} else if (item.ItemType == eItemType.Nest) {
				// Nests use the diagonal AccMove placement and are sized by their core size.
				Box box = new Box(item, m_allShapes.Count + 1);
				box.PatternBase = new SizeF((float)CurrentLayout.PatternBase.x, (float)CurrentLayout.PatternBase.y);
				box.CurrentRect = new Rect(10+AccMove, 10 + AccMove, (float)item.CoreSize.x * 1000, (float)item.CoreSize.y * 1000);
				box.Flip();
				box.CurrentRect.IsDrawTriangle = true;
				box.Item = item;
				newShape = box;
				AccMove += 10;

			} else if (item.ItemType == eItemType.Cylinder) {
				// Size.x is used as the radius. The centre is shifted by one radius so the circle
				// starts at the insertion point.
				float radius = xsize; // mm
				float offsetX = radius + m_AccMoveOffsetX; // mm
				float offsetY = radius + m_AccMoveOffsetY; // mm

				Cylinder cylinder = new Cylinder(item, offsetX, offsetY, radius, 0.0f, m_allShapes.Count + 1);
				cylinder.PatternBase = new SizeF((float)CurrentLayout.PatternBase.x, (float)CurrentLayout.PatternBase.y);
				cylinder.Flip();
				cylinder.Item = item;
				newShape = cylinder;
				UpdateItemOffsets(coreXsize, coreYsize);
			}
			if (newShape != null) {
				newShape.IsSelect = true;
				m_allShapes.Add(newShape);
			}
			this.Invalidate();

			float x = 0.0f, y = 0.0f, z = 0.0f;
			GetSelectedItemCenterPoint(ref x, ref y , ref z);
			// AccMove goes back to 0 once its point leaves the container. Only the Nest path
			// advances it in this method.
			if (!IsInside(AccMove, AccMove)) {
				AccMove = 0;
			}
			if (ItemCountChange != null) {
				ItemCountChange(x, y, z);
			}
			if (SelectChange != null) {
				SelectChange(x, y, z);
			}
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
            action.AfterActionShapes = this.CloneShapes();
            this.PushUndoList(action);
		}

		/// <summary>
		/// Adds a pattern as one ContainerBox at the diagonal insertion point. It is sized from the
		/// pattern's used container, or from its pattern base when there is none.
		/// </summary>
		public void Add(ContainerPattern pattern) {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Add ContainerPattern";
			action.BeforeActionShapes = CloneShapes();
			ContainerBox cBox = new ContainerBox(pattern, m_allShapes.Count + 1);
			cBox.PatternBase = new SizeF((float)CurrentLayout.PatternBase.x, (float)CurrentLayout.PatternBase.y);
			if (pattern.UsedContainer != null) {
				cBox.CurrentRect = new Rect((10 + AccMove), (10 + AccMove), (float)pattern.UsedContainer.Size.x * 1000, (float)pattern.UsedContainer.Size.y * 1000);
			} else {
				cBox.CurrentRect = new Rect((10 + AccMove), (10 + AccMove), (float)pattern.PatternBase.x * 1000, (float)pattern.PatternBase.y * 1000);
			}
			cBox.Flip();
			cBox.CurrentRect.IsDrawTriangle = true;
			// Item may be null here. CalCoverage and ApplyPatternLayoutChanges handle such shapes
			// through their ContainerBox pattern.
			cBox.Item = pattern.UsedContainer;
			cBox.IsSelect = true;
			m_allShapes.Add(cBox);

			this.Invalidate();

			float x = 0.0f, y = 0.0f, z = 0.0f;
			GetSelectedItemCenterPoint(ref x, ref y, ref z);
			AccMove += 10;
			if (!IsInside(AccMove, AccMove)) {
				AccMove = 0;
			}

			if (ItemCountChange != null) {
				ItemCountChange(x, y, z);
			}
			if (SelectChange != null) {
				SelectChange(x, y, z);
			}
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
            action.AfterActionShapes = this.CloneShapes();
            this.PushUndoList(action);
		}

		/// <returns>A list of BaseShape</returns>
		private List<BaseShape> CloneShapes() {
			List<BaseShape> clone = new List<BaseShape>();
			for (int i = 0; i < m_allShapes.Count; i++) {
				clone.Add(m_allShapes[i].Clone());
			}
			return clone;
		}
		/// <summary>
		/// Removes every selected shape and closes the gaps in the pick order. Example: removing
		/// orders 2 and 4 from 1 to 5 turns 3 into 2 and 5 into 3.
		/// </summary>
		public void Remove() {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Remove Items";
			action.BeforeActionShapes = CloneShapes();
			List<BaseShape> removedBaseShapes = m_allShapes.FindAll(shape => { return shape.IsSelect; });
			m_allShapes.RemoveAll(shape => { return shape.IsSelect; });

			foreach (var sh in m_allShapes)
			{
				var n = 0;
				foreach (var removedBaseShape in removedBaseShapes)
				{
					if (sh.Order > removedBaseShape.Order)
					{
						n++;
					}
				}
				sh.Order -= n;
			}

			this.Invalidate();
			
			// Nothing stays selected after the removal, so the reported point is 0,0,0.
			float x = 0.0f, y = 0.0f, z = 0.0f;
            GetSelectedItemCenterPoint(ref x, ref y, ref z);
			// Both insertion offsets start over at the corner after a removal.
			AccMove = 0;
			m_AccMoveOffsetX = 0f;
			m_AccMoveOffsetY = 0f;
			if (ItemCountChange != null) {
				ItemCountChange(x, y, z);
			}
			
			if (SelectChange != null) {
				SelectChange(x, y, z);
			}
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// Adds angle degrees to each selected shape's RotAngle and turns it about its own centre.
		/// The menu passes 90.
		/// </summary>
		public void Rotate(float angle) {

			ActionStruct action = new ActionStruct();
			action.ActionName = "Rotate Items";
			action.BeforeActionShapes = this.CloneShapes();

			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect) {
					m_allShapes[i].RotAngle += angle;
					m_allShapes[i].Rotate(angle, m_allShapes[i].CenterPoint.X, m_allShapes[i].CenterPoint.Y);
				}
			}

			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
			this.Invalidate();
		}

		/// <summary>
		/// Copy replaces the clipboard with clones of the selected shapes. With nothing selected it
		/// empties the clipboard and disables Paste in the menu.
		/// </summary>
		List<BaseShape> ClipBoardList;
		public void Copy() {
			this.ClipBoardList.Clear();
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect) {
					this.ClipBoardList.Add(m_allShapes[i].Clone());
				}
			}
		}

		/// <summary>
		/// Paste re-adds each clipboard entry through Add, so pasted shapes land at the next
		/// insertion offset, not at their copied positions. The undo steps that each Add pushes are
		/// dropped, so the Paste step is the only one.
		/// </summary>
		public void Paste() {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Paste";
			action.BeforeActionShapes = this.CloneShapes();
			// The undo depth is recorded so the steps pushed by the nested Add calls can be popped
			// again.
			int undoCount = UndoList.Count;
			if (this.ClipBoardList.Count > 0) {
				// Existing shapes are deselected so only the pasted shapes end up selected.
				foreach (var shape in m_allShapes) {
					shape.IsSelect = false;
				}
				for (int j = 0; j < this.ClipBoardList.Count; j++) {
					BaseShape baseShape = this.ClipBoardList[j].Clone();
					// ContainerBox is tested first so patterns re-enter through the pattern
					// overload of Add.
					if (baseShape is ContainerBox) {
						this.Add((baseShape as ContainerBox).Pattern);
					} else if (baseShape is Box || baseShape is Cylinder) {
						this.Add(baseShape.Item);
					}
				}
			}
			while (UndoList.Count > undoCount) UndoList.Pop();
			this.Invalidate();

			float x = 0.0f, y = 0.0f, z = 0.0f;
			GetSelectedItemCenterPoint(ref x, ref y, ref z);

			if (ItemCountChange != null) {
				ItemCountChange(x, y, z);
			}
			
			if (SelectChange != null) {
				SelectChange(x, y, z);
			}
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// Returns a new list of the selected shape objects in m_allShapes order.
		/// </summary>
		List<BaseShape> SelectedShapes() {
			List<BaseShape> res = new List<BaseShape>();
			foreach (var v in m_allShapes) {
				if (v.IsSelect) {
					res.Add(v);
				}
			}
			return res;
		}

		/// <summary>
		/// Centre of the bounding box, where Top is the largest y and Bottom the smallest. Example:
		/// shapes spanning x 100 to 500 and y 50 to 250 give (300, 150).
		/// </summary>
		PointF CenterOfSelectShapes(List<BaseShape> tshapes) {
			double lm = double.MaxValue, rm = double.MinValue, tm = double.MinValue, bm = double.MaxValue;
			for (int i = 0; i < tshapes.Count; i++) {
				if (tshapes[i].Left < lm) lm = tshapes[i].Left;
				if (tshapes[i].Right > rm) rm = tshapes[i].Right;
				if (tshapes[i].Top > tm) tm = tshapes[i].Top;
				if (tshapes[i].Bottom < bm) bm = tshapes[i].Bottom;
			}
			return new PointF((float)((lm + rm) / 2.0), (float)((tm + bm) / 2.0));
		}

		/// <summary>
		/// Counted afresh on every read by scanning every shape.
		/// </summary>
		public int SelectCount {
			get {
				int result = 0;
				foreach (var v in m_allShapes) {
					if (v.IsSelect) {
						result++;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The reference flag is cleared for every shape, so Align has no reference until the next
		/// click.
		/// </summary>
		public void SelectAll(bool val) {

			for (int i = 0; i < m_allShapes.Count; i++) {
				m_allShapes[i].IsSelect = val;
				m_allShapes[i].IsRefSelect = false;
			}

			this.Invalidate();

			float x = 0.0f, y = 0.0f, z = 0.0f;
			GetSelectedItemCenterPoint(ref x, ref y, ref z);
			if (SelectChange != null) {
				SelectChange(x, y, z);
			}
		}

		/// <summary>
		/// Moves every selected shape except the reference shape so that the chosen edge or centre
		/// matches the reference. Nothing happens unless there is a reference and at least one
		/// other selected shape.
		/// </summary>
		public void Align(AlignType alignType) {
			List<BaseShape> targetBPS;
			BaseShape targetBaseShape;
			if (getAlignData(out targetBPS, out targetBaseShape) == false) {
				return;
			}

			ActionStruct action = new ActionStruct();
			action.ActionName = "Align";
			action.BeforeActionShapes = this.CloneShapes();

			for (int i = 0; i < targetBPS.Count; i++) {
				float xoffset = 0.0f, yoffset = 0.0f;
				switch (alignType) {
					case AlignType.Left:
						// Example: reference Left 100 and shape Left 140 give an x offset of −40.
						xoffset = targetBaseShape.Left - targetBPS[i].Left;
						break;
					case AlignType.Right:
						xoffset = targetBaseShape.Right - targetBPS[i].Right;
						break;
					case AlignType.Center:
						xoffset = targetBaseShape.CenterPoint.X - targetBPS[i].CenterPoint.X;
						break;
					case AlignType.Top:
						// Shapes hold screen coordinates (y down), so the top edge on screen is Bottom.
						yoffset = targetBaseShape.Bottom - targetBPS[i].Bottom;
						break;
					case AlignType.Middle:
						yoffset = targetBaseShape.CenterPoint.Y - targetBPS[i].CenterPoint.Y;
						break;
					case AlignType.Bottom:
						yoffset = targetBaseShape.Top - targetBPS[i].Top;
						break;
					default:
						break;
				}
				// Shapes already aligned are not moved.
				if (xoffset != 0.0f || yoffset != 0.0f) {
					targetBPS[i].Offset(new PointF(xoffset, yoffset));
				}
			}
			this.Invalidate();
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);

			float x = 0.0f, y = 0.0f, z = 0.0f;
			GetSelectedItemCenterPoint(ref x, ref y, ref z);
			if (SelectChange != null) {
				SelectChange(x, y, z);
			}
			
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
		}

		/// <summary>
		/// Turns every shape, selected or not, by 90 degrees about the centre of the bounding box
		/// of all shapes.
		/// </summary>
		public void LayoutRotate() {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Layout Rotate";
			action.BeforeActionShapes = this.CloneShapes();
			PointF CenterOfShapes = CenterOfSelectShapes(m_allShapes);
			for (int i = 0; i < m_allShapes.Count; i++) {
				m_allShapes[i].Rotate(90, CenterOfShapes.X, CenterOfShapes.Y);
				m_allShapes[i].RotAngle += 90;
			}
			this.Invalidate();

			float x = 0.0f, y = 0.0f, z = 0.0f;
			this.GetSelectedItemCenterPoint(ref x, ref y, ref z);
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// Moves every shape so the bounding-box centre of all shapes lands on the pattern-base
		/// centre. Example: a 1.2 × 0.8 m base has its centre at (600, 400); shapes centred at
		/// (550, 420) move by (50, −20).
		/// </summary>
		public void MoveLayoutToCenterOfContainer() {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Move To Center";
			action.BeforeActionShapes = this.CloneShapes();
			PointF CenterOfShapes = CenterOfSelectShapes(m_allShapes);
			PointF CenterOfContainer = new PointF((float)(m_currentLayout.PatternBase.x / 2) * 1000, (float)(m_currentLayout.PatternBase.y / 2) * 1000);

			float xoffset = CenterOfContainer.X - CenterOfShapes.X;
			float yoffset = CenterOfContainer.Y - CenterOfShapes.Y;
			for (int i = 0; i < m_allShapes.Count; i++) {
				m_allShapes[i].Offset(new PointF(xoffset, yoffset));
			}

			this.Invalidate();

			float x = 0.0f, y = 0.0f, z = 0.0f;
			this.GetSelectedItemCenterPoint(ref x, ref y, ref z);
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// Packs the selected shapes edge to edge along one axis with no gaps. The anchor is the
		/// selected shape that comes last in m_allShapes order, and it stays in place.
		/// </summary>
		public void Distribute(bool bHorizontal) {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Distribute";
			action.BeforeActionShapes = this.CloneShapes();

			List<BaseShape> distributeShape = SelectedShapes();
			// With fewer than two selected shapes the method returns before anything is pushed to
			// the undo stack.
			if (distributeShape.Count < 2) return;

			BaseShape lastActiveShape = distributeShape[this.SelectCount - 1];
			SortItemsByLeftOrTop(distributeShape, bHorizontal);
			int index = distributeShape.IndexOf(lastActiveShape);
			if (index > 0) {
				// Shapes before the anchor in sorted order are packed toward lower values, each
				// ending where its neighbour begins. Example: 100 mm wide shapes with the anchor
				// at Left 300 put its left neighbour at Left 200.
				for (int j = index - 1; j >= 0; j--) {
					if (bHorizontal) {
						distributeShape[j].Left = distributeShape[j + 1].Left - (distributeShape[j].Right - distributeShape[j].Left);
					} else {
						distributeShape[j].Bottom = distributeShape[j + 1].Bottom - (distributeShape[j].Top - distributeShape[j].Bottom);
					}
				}
			}
			if (index < (this.SelectCount - 1)) {
				// Shapes after the anchor are packed toward higher values. In the same example,
				// the right neighbour starts at Left 400.
				for (int i = index + 1; i < this.SelectCount; i++) {
					if (bHorizontal) {
						distributeShape[i].Left = distributeShape[i - 1].Left + (distributeShape[i - 1].Right - distributeShape[i - 1].Left);
					} else {
						distributeShape[i].Bottom = distributeShape[i - 1].Bottom + (distributeShape[i - 1].Top - distributeShape[i - 1].Bottom);
					}
				}

			}
			this.Invalidate();

			float x = 0.0f, y = 0.0f, z = 0.0f;
			this.GetSelectedItemCenterPoint(ref x, ref y, ref z);
			if (PositionChange != null) {
				PositionChange(x, y, z);
			}
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// Mirrors every shape, not only the selected ones.
		/// </summary>
		public void MirrorX() {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Mirror X";
			action.BeforeActionShapes = this.CloneShapes();
			for (int i = 0; i < m_allShapes.Count; i++) {
				m_allShapes[i].MirrorX();
			}
			this.Invalidate();
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		public void MirrorY() {
			ActionStruct action = new ActionStruct();
			action.ActionName = "Mirror Y";
			action.BeforeActionShapes = this.CloneShapes();
			for (int i = 0; i < m_allShapes.Count; i++) {
				m_allShapes[i].MirrorY();
			}
			this.Invalidate();
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// TempBPS：同组对象串   TempShape：参考对象
		/// </summary>
		/// <param name="TempBPS"></param>
		/// <param name="TempShape"></param>
		/// <returns></returns>
		private bool getAlignData(out List<BaseShape> TempBPS, out BaseShape TempShape) {
			TempBPS = new List<BaseShape>();
			TempShape = new BaseShape();
			bool found = false;
			for (int i = m_allShapes.Count - 1; i >= 0; i--) {
				if (m_allShapes[i].IsRefSelect) {
					TempShape = m_allShapes[i];
					found = true;
				} else if (m_allShapes[i].IsSelect) {
					TempBPS.Add(m_allShapes[i]);
				}
			}
			return TempBPS.Count > 0 && found;
		}
		/// <summary>
		/// sort the shapes in array
		/// </summary>
		/// <param name="bShapes"></param>
		/// <param name="byLeft"></param>
		private void SortItemsByLeftOrTop(List<BaseShape> bShapes, bool byLeft) {
			for (int i = 0; i < bShapes.Count - 1; i++) {
				for (int j = i + 1; j < bShapes.Count; j++) {
					if (byLeft) {
						if (bShapes[i].Left > bShapes[j].Left) {
							BaseShape baseShape = bShapes[j];
							bShapes[j] = bShapes[i];
							bShapes[i] = baseShape;
						}
					} else {
						if (bShapes[i].Bottom > bShapes[j].Bottom) {
							BaseShape baseShape2 = bShapes[j];
							bShapes[j] = bShapes[i];
							bShapes[i] = baseShape2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sum of the shapes' horizontal areas divided by the pattern-base area. Example: areas
		/// summing to 0.24 on a 1.2 × 0.8 base give 0.25. Overlapping shapes can push the result
		/// above 1.
		/// </summary>
		public double CalCoverage() {
			double area = 0;
			foreach (var v in m_allShapes) {
				if (v.Item != null) {
					area += v.Item.HorisontalArea;
				} else {
					// A shape without an Item is cast to ContainerBox, and its pattern's used
					// container or pattern base supplies the area.
					if (((ContainerBox)v).Pattern.UsedContainer != null) {
						area += ((ContainerBox)v).Pattern.UsedContainer.HorisontalArea;
					} else {
						area += ((ContainerBox)v).Pattern.PatternBase.x * ((ContainerBox)v).Pattern.PatternBase.y;
					}
				}
			}
			return area / (this.CurrentLayout.PatternBase.x * this.CurrentLayout.PatternBase.y);
		}
		#endregion

		#region check the items are in the pattern effective area
		/// <summary>
		/// update the items's position and check BaseShapes in borderControl
		/// </summary>
		/// <param name="tlist"></param>
		/// <param name="Align"></param>
		/// <returns></returns>
		private bool CheckOutBorder(List<BaseShape> tlist, bool Align) {
			bool isModify = false;
			float outBorderLeft = 0, outBorderRight = 0, outBorderTop = 0, outBorderBottom = 0, outBorderHeight = 0;

			// Find border for all items
			GetOutBorderOfItems(tlist, ref outBorderLeft, ref outBorderRight, ref outBorderTop, ref outBorderBottom, ref outBorderHeight);
			float xtemp = 0;
			float ytemp = 0;
			// One x shift and one y shift are worked out. When both the left and the right test
			// apply, the right one is assigned later and wins, and the bottom test wins over the
			// top test the same way.
			if (Math.Abs(outBorderLeft - m_layoutMarginX) > 0.0001 && outBorderLeft < m_layoutMarginX) {
				xtemp = m_layoutMarginX * 1000 - outBorderLeft;
				isModify = true;
			}
			if (Math.Abs(outBorderTop - this.m_layoutTopBorder) > 0.0001 && outBorderTop > this.m_layoutTopBorder) {
				ytemp = this.m_layoutTopBorder - outBorderTop;
				isModify = true;
			}
			if (Math.Abs(outBorderRight - this.m_layoutRightBorder) > 0.0001 && outBorderRight > this.m_layoutRightBorder) {
				xtemp = this.m_layoutRightBorder - outBorderRight;
				isModify = true;
			}
			if (Math.Abs(outBorderBottom - m_layoutMarginY) > 0.0001 && outBorderBottom < m_layoutMarginY) {
				ytemp = m_layoutMarginY * 1000 - outBorderBottom;
				isModify = true;
			}

			// Shapes are shifted and written back through RefShape only when Align is true, so
			// tlist must hold copies that have RefShape set. The return value reports whether a
			// shift was needed either way.
			for (int i = 0; i < tlist.Count; i++) {
				if (Align == true) {
					tlist[i].Offset(new PointF(xtemp, ytemp));
					tlist[i].RefShape.UpdateData(tlist[i]);
				}
			}
			return isModify;
		}

		/// <summary>
		/// return the shape element toppest,lowest,leftest,rightest
		/// </summary>
		/// <param name="tshapes"></param>
		/// <param name="leftval"></param>
		/// <param name="rightval"></param>
		/// <param name="topval"></param>
		/// <param name="bottomval"></param>
		/// <param name="heightval"></param>
		private void GetOutBorderOfItems(List<BaseShape> tshapes, ref float leftval, ref float rightval, ref float topval, ref float bottomval, ref float heightval) {
			// The highest PosZ is returned as the height. With an empty list the float sentinels
			// are returned unchanged.
			float lm = float.MaxValue, rm = float.MinValue, tm = float.MinValue, bm = float.MaxValue, zm = float.MinValue; ;
			for (int i = 0; i < tshapes.Count; i++) {
				if (tshapes[i].Left < lm) lm = tshapes[i].Left;
				if (tshapes[i].Right > rm) rm = tshapes[i].Right;
				if (tshapes[i].Top > tm) tm = tshapes[i].Top;
				if (tshapes[i].CenterPoint.Y < bm) bm = tshapes[i].Bottom;
				if (tshapes[i].PosZ > zm) zm = tshapes[i].PosZ;
			}
			leftval = lm;
			rightval = rm;
			topval = tm;
			bottomval = bm;
			heightval = zm;
		}
		#endregion

		#region item counter

		public int ItemCount {
			get {
				return m_allShapes.Count;
			}
		}
		#endregion

		#region Action list for undo and redo

		/// <summary>
		/// Recording a new action discards the redo branch.
		/// </summary>
		private void PushUndoList(ActionStruct action) {
			UndoList.Push(action);
			RedoList.Clear();
		}

		//save the operation all Item data
		class ActionStruct {
			public string ActionName;
			public List<BaseShape> BeforeActionShapes;
			public List<BaseShape> AfterActionShapes;
		}
		#endregion

		#region snap point and Auto align

		/// <summary>
		/// Builds four thin probe strips just outside the shape, each 10% of its width or height
		/// thick and inset by 10% at the ends. Example: a 200 × 100 box gets 20 mm strips on the
		/// left and right and 10 mm strips on the top and bottom.
		/// </summary>
		private void SnapToNeighbour(BaseShape bShape) {
			float xoffset = (float)((bShape.Right - bShape.Left) * 0.1);
			float yoffset = (float)((bShape.Top - bShape.Bottom) * 0.1);

			if (bShape is Box) {
				Box leftshape = new Box(bShape.Item, bShape.Order);
				Box rightshape = new Box(bShape.Item, bShape.Order);
				Box topshape = new Box(bShape.Item, bShape.Order);
				Box bottomshape = new Box(bShape.Item, bShape.Order);
				leftshape.CurrentRect = new Rect(bShape.Left - xoffset, bShape.Bottom + yoffset, xoffset, bShape.Top - bShape.Bottom - 2 * yoffset);
				rightshape.CurrentRect = new Rect(bShape.Right, bShape.Bottom + yoffset, xoffset, bShape.Top - bShape.Bottom - 2 * yoffset);
				topshape.CurrentRect = new Rect(bShape.Left + xoffset, bShape.Top, bShape.Right - bShape.Left - 2 * xoffset, yoffset);
				bottomshape.CurrentRect = new Rect(bShape.Left + xoffset, bShape.Bottom - yoffset, bShape.Right - bShape.Left - 2 * xoffset, yoffset);
				// A box hemmed in on all four sides by unselected shapes is not moved.
				if (Intersectwith(leftshape) && Intersectwith(rightshape) && Intersectwith(topshape) && Intersectwith(bottomshape)) {
					return;
				}

				SnapToNearestX(bShape, leftshape, rightshape);
				SnapToNearestY(bShape, topshape, bottomshape);
			}
		}

		/// <summary>
		/// The first unselected shape that touches exactly one side strip decides the move, and the
		/// box is shifted so their edges meet. Touching both strips, or neither, causes no move.
		/// </summary>
		private void SnapToNearestX(BaseShape bshape, BaseShape left, BaseShape right) {
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect == false) {
					PointF destPoint = new PointF();
					float w = bshape.Right - bshape.Left;
					if (m_allShapes[i].Intersects(left) && !m_allShapes[i].Intersects(right)) {
						destPoint.X = m_allShapes[i].Right;
						bshape.Offset(new PointF(destPoint.X - bshape.Left, 0));
						return;
					} else {
						if (m_allShapes[i].Intersects(right) && !m_allShapes[i].Intersects(left)) {
							destPoint.X = m_allShapes[i].Left - w;
							bshape.Offset(new PointF(destPoint.X - bshape.Left, 0));
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves the selected shapes by 1 mm for each Ctrl+arrow press. Up is −1 because shape y
		/// grows downward on screen.
		/// </summary>
		private void MoveShapes(Keys tkey) {
			List<BaseShape> s = this.SelectedShapes();
			if (s.Count == 0) return;

			ActionStruct action = new ActionStruct();
			action.ActionName = "Offset with Ctrl+Arrow";
			action.BeforeActionShapes = this.CloneShapes();

			PointF offset = new PointF();
			switch (tkey) {
				case Keys.Left:
					offset = new PointF(-1, 0);
					break;
				case Keys.Right:
					offset = new PointF(1, 0);
					break;
				case Keys.Up:
					offset = new PointF(0, -1);
					break;
				case Keys.Down:
					offset = new PointF(0, 1);
					break;
				// Any key other than an arrow returns before a step is pushed, even though the
				// before snapshot was already taken.
				default: return;
			}
			for (int i = 0; i < s.Count; i++) {
				s[i].Offset(offset);
			}
			this.Invalidate();

			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// Writes each drag copy back into the shape it was cloned from.
		/// </summary>
		private void UpdateData() {
			foreach (var v in m_currentSelectShapeCopy) {
				v.RefShape.UpdateData(v, 0);//place the layout and select
			}
		}

        /// <summary>
        /// True when any shape intersects another. Every pair is checked, in O(n²) time.
        /// </summary>
        public bool CheckOverlapStatus() {
            foreach (var v in m_allShapes) {
                if (IsOverlappingWith(v)) {
                    return true;
                }
            }
            return false;
        }

		private bool IsOverlappingWith(BaseShape bs) {
			// Container shapes never count as overlapping. The shape itself is skipped by
			// reference.
			if (bs is Container) return false;
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (bs != m_allShapes[i]) {
					if (m_allShapes[i].Intersects(bs)) {
						return true;
					}
				}
			}
			return false;
		}

		private void CheckToUpdateOverlap() {
			for (int i = 0; i < m_allShapes.Count; i++) {
				m_allShapes[i].IsOverlap = false;// always set overlap state to false
			}
		}

		/// <param name="selectedShapes"></param>
		/// <returns>if has conflicts with the others</returns>
		private bool CheckOverlapWithOthers(List<BaseShape> selectedShapes) {
			foreach (var v in selectedShapes) {
				foreach (var shape in m_allShapes) {
					if (!selectedShapes.Contains(shape)) {
						if (v.Intersects(shape)) {
							Helper.OutputLogDebug("LayoutEdit: overlapped");
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike SnapToNearestX this loop does not stop at the first match, so every matching
		/// shape applies its shift in turn.
		/// </summary>
		private void SnapToNearestY(BaseShape bShape, BaseShape top, BaseShape bottom) {
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (!m_allShapes[i].IsSelect) {
					PointF destPoint = new PointF();
					if (m_allShapes[i].Intersects(top) && !m_allShapes[i].Intersects(bottom)) {
						// Touching the top strip aligns this shape's top with the other shape's
						// bottom.
						destPoint.Y = m_allShapes[i].Bottom - (bShape.Top - bShape.Bottom);
						bShape.Offset(new PointF(0, destPoint.Y - bShape.Bottom));
					} else {
						if (m_allShapes[i].Intersects(bottom) && !m_allShapes[i].Intersects(top)) {
							destPoint.Y = m_allShapes[i].Top;
							bShape.Offset(new PointF(0, destPoint.Y - bShape.Bottom));
						}
					}

				}
			}
		}

		/// <summary>
		/// True when any unselected shape intersects the probe.
		/// </summary>
		private bool Intersectwith(BaseShape trect) {
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (!m_allShapes[i].IsSelect) {
					if (m_allShapes[i].Intersects(trect)) {
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		#region new features for Pick N Place 2.0

		/// <summary>
		/// 2.0 For Item

		/// Get the pick order number 
		/// </summary>
		/// <returns></returns>
		public int GetSelectedOrder() {
			// Returns 0 unless exactly one shape is selected.
			if (this.SelectCount != 1) return 0;

			List<BaseShape> s = this.SelectedShapes();
			for (int i = 0; i < s.Count; i++) {
				if (s[i].IsSelect) {
					return s[i].Order;
				}
			}

			return 0;
		}

		/// <summary>
		/// 2.0 For Item

		/// update the pick order number to selected BaseShape
		/// </summary>
		/// <param name="newOrder"></param>
		/// <returns></returns>
		public int SetSelectedOrder(int newOrder) {
			// With other than one selected shape the request is echoed back unchanged. An
			// out-of-range order returns the current order, and neither case pushes an undo step.
			if (this.SelectCount != 1) return newOrder;

			ActionStruct action = new ActionStruct();
			action.ActionName = "Set Selected Pick Order";
			action.BeforeActionShapes = this.CloneShapes();

			int lastorder = 0;
			for(int i=0;i<m_allShapes.Count;i++){
				if (m_allShapes[i].IsSelect) {
					lastorder = m_allShapes[i].Order;
					break;
				}
			}
			if (newOrder < 1 || newOrder > this.m_allShapes.Count) {
				return lastorder;
			}
			// Example for orders 1 to 5: moving 2 to 4 shifts 3 and 4 down to 2 and 3; moving 4 to
			// 2 shifts 2 and 3 up to 3 and 4.
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect) {
					m_allShapes[i].Order = newOrder;
				} else if (m_allShapes[i].Order <= newOrder && m_allShapes[i].Order > lastorder) {
					m_allShapes[i].Order -= 1;
				} else if (m_allShapes[i].Order >= newOrder && m_allShapes[i].Order < lastorder) {
					m_allShapes[i].Order += 1;
				}
			}
			this.Invalidate();

			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
			return newOrder;
		}

		/// <summary>
		/// 2.0 For Item

		/// Get the Accepted state
		/// </summary>
		/// <returns></returns>
		public bool GetSelectedAccepted() {
			// Returns true when not exactly one shape is selected.
			if (this.SelectCount != 1) return true;

			List<BaseShape> s = this.SelectedShapes();
			for (int i = 0; i < s.Count; i++) {
				if (s[i].IsSelect) {
					return s[i].Accepted;
				}
			}

			return true;
		}

		/// <summary>
		/// 2.0 For Item

		/// update the Accepted state to selected BaseShape
		/// </summary>
		/// <param name="newAccepted"></param>
		public void SetSelectedAccepted(bool newAccepted) {
			// Applies the flag to every selected shape and pushes an undo step even when none is
			// selected.
			ActionStruct action = new ActionStruct();
			action.ActionName = "Set Selected Accepted";
			action.BeforeActionShapes = this.CloneShapes();

			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect) {
					m_allShapes[i].Accepted = newAccepted;
				}
			}
			this.Invalidate();

			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);


		}

		/// <summary>
		/// Get the Rotation angle
		/// </summary>
		/// <returns></returns>
		public float GetSelectedItemRotation() {
			// Returns the rotation of the first selected shape in list order, or 0 with no
			// selection.
			if (this.SelectCount == 0) return 0;

			List<BaseShape> s = this.SelectedShapes();
			for (int i = 0; i < s.Count; i++) {
				if (s[i].IsSelect) {
					return s[i].RotAngle;
				}
			}

			return 0;
		}

		/// <summary>
		/// 2.0 For Item
		/// update the Rotation angle to selected BaseShape
		/// </summary>
		/// <param name="angle"></param>
		public void SetSelectedItemRotation(float angle) {
			if (this.SelectCount == 0) return;

			ActionStruct action = new ActionStruct();
			action.ActionName = "Set Selected Item Rotation";
			action.BeforeActionShapes = this.CloneShapes();

			// Example: a shape at RotAngle 30 given 90.7 turns by 60 and stores 90.
			List<BaseShape> s = this.SelectedShapes();
			for (int i = 0; i < s.Count; i++) {
				if (s[i].IsSelect) {
					// The angle is truncated to whole degrees; the shape turns to it about its centre.
					s[i].Rotate((int)angle - s[i].RotAngle, s[i].CenterPoint.X, s[i].CenterPoint.Y);
					s[i].RotAngle = (int)angle;
				}
			}
			this.Invalidate();

			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// Update the BaseShape's x,y,z position and the item distance between item and containerBottom.
		/// </summary>
		/// <param name="xvalue"></param>
		/// <param name="yvalue"></param>
		/// <param name="zvalue"></param>
		public void SetSelectedItemPosition(float xvalue, float yvalue, float zvalue) {
			// All selected shapes move by the same delta, so the group keeps its arrangement while
			// its reference point moves to the given values. Example: a reference of (100, 200, 0)
			// set to (150, 180, 10) moves each shape by (50, −20) and raises PosZ by 10.
			if (this.SelectCount == 0) return;
			float oldx = 0.0f, oldy = 0.0f, oldz = 0.0f;

			ActionStruct action = new ActionStruct();
			action.ActionName = "Set Selected Item Pos";
			action.BeforeActionShapes = this.CloneShapes();

			this.GetSelectedItemCenterPoint(ref oldx, ref oldy, ref oldz);
			List<BaseShape> s = this.SelectedShapes();
			for (int i = 0; i < s.Count; i++) {
				s[i].Offset(new PointF(xvalue - oldx, yvalue - oldy));
				s[i].PosZ += zvalue - oldz;
			}
			this.Invalidate();
			
			action.AfterActionShapes = this.CloneShapes();
			this.PushUndoList(action);
		}

		/// <summary>
		/// 2.0 For Item

		/// Get the x,y,z position of SelectedItemsCenter
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public void GetSelectedItemCenterPoint(ref float x, ref float y, ref float z) {
			// This reference point is not a true centre. It takes the smallest centre x, the
			// largest centre y and the largest PosZ among the selected shapes.
			List<BaseShape> s = this.SelectedShapes();
			double l = double.MaxValue, t = double.MinValue, h = double.MinValue;
			for (int i = 0; i < s.Count; i++) {
				if (s[i].CenterPoint.X < l)
					l = s[i].CenterPoint.X;
				if (s[i].CenterPoint.Y > t)
					t = s[i].CenterPoint.Y;
				if (s[i].PosZ > h)
					h = s[i].PosZ;
			}
			// With no selection the double sentinels become float infinities when cast, so 0 is
			// reported instead.
			if (float.IsInfinity((float)l) == false) {
				x = (float)l;
			} else {
				x = 0;
			}
			if (float.IsInfinity((float)t) == false) {
				y = (float)t;
			} else {
				y = 0;
			}
			if (float.IsInfinity((float)h) == false) {
				z = (float)h;
			} else {
				z = 0;
			}
		}
		#endregion

		#region Draw Frame

		void DrawFrame(Graphics g) {
			if (this.m_currentContainerShape == null) return;
			// The axis arrows are one third of the shorter container side long. Label offsets
			// divided by m_zoom keep them at a constant pixel distance at any zoom.
			PointF origin = new PointF(m_currentContainerShape.LocPoint.X, m_currentContainerShape.LocPoint.Y),
				xAxisEnd = new PointF((float)(origin.X + 0.33 * Math.Min(m_currentContainerShape.Size.Width, m_currentContainerShape.Size.Height) * 1000), origin.Y),
				yAxisEnd = new PointF(origin.X, (float)(origin.Y + 0.33 * Math.Min(m_currentContainerShape.Size.Width, m_currentContainerShape.Size.Height) * 1000)),
				xLabelPoint = new PointF((float)(xAxisEnd.X + 5 / m_zoom), (float)(xAxisEnd.Y + 10 / m_zoom)),
				yLabelPoint = new PointF((float)(yAxisEnd.X - 5 / m_zoom), (float)(yAxisEnd.Y + 15 / m_zoom));
			// The frame points are flipped with the same helper ApplyPatternLayoutChanges uses,
			// relative to the container size.
			BasicMath.YFlipPoint(m_currentContainerShape.Size, ref origin);
			BasicMath.YFlipPoint(m_currentContainerShape.Size, ref xAxisEnd);
			BasicMath.YFlipPoint(m_currentContainerShape.Size, ref yAxisEnd);
			BasicMath.YFlipPoint(m_currentContainerShape.Size, ref xLabelPoint);
			BasicMath.YFlipPoint(m_currentContainerShape.Size, ref yLabelPoint);

			g.DrawLine(DrawingFactor.FramePen, origin, xAxisEnd);
			g.DrawLine(DrawingFactor.FramePen, origin, yAxisEnd);

			// Font size is divided by m_zoom so labels stay the same size on screen. A minimum of 1
			// keeps it valid when zoomed far in.
			float fsize = (float)(10 / m_zoom);
			if (fsize <= 1) {
				fsize = 1;
			}
			// The font is replaced on every paint. Any failure while drawing the labels is
			// swallowed so the rest of the paint goes on.
			m_frameFont?.Dispose();
			m_frameFont = new Font(FontFamily.GenericSansSerif, fsize);
			try {
				g.DrawString("X", m_frameFont, DrawingFactor.ContainerBrush, xLabelPoint);
				g.DrawString("Y", m_frameFont, DrawingFactor.ContainerBrush, yLabelPoint);
			} catch {
			}

			// In Stick layouts a second cross is drawn at the container centre plus the TCP
			// offsets (metres × 1000). Its x arm is turned by TCPAngleOffset radians and its y arm
			// is perpendicular to it.
			if (LayoutType == eLayoutType.Stick) {//draw TCP Offset Stick

				PointF tcpOrigin = new PointF(m_currentContainerShape.LocPoint.X + 1000*m_currentContainerShape.Size.Width / 2 + 1000*(float)TCPXOffset, m_currentContainerShape.LocPoint.Y + 1000*m_currentContainerShape.Size.Height / 2 + 1000*(float)TCPYOffset),
						tcpXAxisEnd = new PointF((float)(tcpOrigin.X + 0.33 * Math.Min(m_currentContainerShape.Size.Width, m_currentContainerShape.Size.Height) * 1000 * Math.Cos(TCPAngleOffset)), (float)(tcpOrigin.Y + 0.33 * Math.Min(m_currentContainerShape.Size.Width, m_currentContainerShape.Size.Height) * 1000 * Math.Sin(TCPAngleOffset))),
						tcpYAxisEnd = new PointF((float)(tcpOrigin.X - 0.33 * Math.Min(m_currentContainerShape.Size.Width, m_currentContainerShape.Size.Height) * 1000 * Math.Sin(-TCPAngleOffset)), (float)(tcpOrigin.Y - 0.33 * Math.Min(m_currentContainerShape.Size.Width, m_currentContainerShape.Size.Height) * 1000 * Math.Cos(-TCPAngleOffset))),
						tcpXLabelPoint = new PointF((float)(tcpXAxisEnd.X + 5 / m_zoom), (float)(tcpXAxisEnd.Y + 10 / m_zoom)),
						tcpYLabelPoint = new PointF((float)(tcpYAxisEnd.X - 5 / m_zoom), (float)(tcpYAxisEnd.Y - 15 / m_zoom));
				BasicMath.YFlipPoint(m_currentContainerShape.Size, ref tcpOrigin);
				BasicMath.YFlipPoint(m_currentContainerShape.Size, ref tcpXAxisEnd);
				BasicMath.YFlipPoint(m_currentContainerShape.Size, ref tcpYAxisEnd);
				BasicMath.YFlipPoint(m_currentContainerShape.Size, ref tcpXLabelPoint);
				BasicMath.YFlipPoint(m_currentContainerShape.Size, ref tcpYLabelPoint);

				g.DrawLine(DrawingFactor.FramePen, tcpOrigin, tcpXAxisEnd);
				g.DrawLine(DrawingFactor.FramePen, tcpOrigin, tcpYAxisEnd);

				// TCP labels use 15 / m_zoom, with the same minimum of 1.
				float fsize2 = (float)(15 / m_zoom);
				if (fsize2 <= 1) {
					fsize2 = 1;
				}
				m_frameFont?.Dispose();
				m_frameFont = new Font(FontFamily.GenericSansSerif, fsize2);
				try {
					g.DrawString("TCP x", m_frameFont, DrawingFactor.ContainerBrush, tcpXLabelPoint);
					g.DrawString("TCP y", m_frameFont, DrawingFactor.ContainerBrush, tcpYLabelPoint);
				} catch {
				}
			}

		}
		#endregion

		#region Menu events

		/// <summary>
		/// Adds another instance of the first selected shape's object (a container box's pattern),
		/// or of the externally selected object when nothing is selected.
		/// </summary>
		private void addToolStripMenuItem_Click(object sender, EventArgs e) {
			BaseObject item = null;
			for (int i = 0; i < m_allShapes.Count; i++) {
				if (m_allShapes[i].IsSelect) {
					item = m_allShapes[i] is ContainerBox ? (m_allShapes[i] as ContainerBox).Pattern : (BaseObject)m_allShapes[i].Item;
					break;
				}
			}
			if (item == null) {
				item = m_selectedObject;
			}
			// Patterns and items take their own Add overloads; other object types add nothing.
			if (item != null) {
				if (item is ContainerPattern) {
					this.Add(item as ContainerPattern);
				} else if (item is Item) {
					this.Add(item as Item);
				}
			}
		}

		private void deleteToolStripMenuItem_Click(object sender, EventArgs e) {
			this.Remove();
		}

		private void rotateToolStripMenuItem_Click(object sender, EventArgs e) {
			// The menu rotate turns each selected shape by 90 degrees about its own centre.
			this.Rotate(90);
		}

		private void copyToolStripMenuItem_Click(object sender, EventArgs e) {
			this.Copy();
		}

		private void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
			this.Paste();
		}

		private void leftToolStripMenuItem_Click(object sender, EventArgs e) {
			// All six align entries share this handler and dispatch on their Text, so renaming an
			// entry's text stops it from aligning.
			switch ((sender as ToolStripMenuItem).Text) {
				case "Left":
					this.Align(AlignType.Left);
					break;
				case "Right":
					this.Align(AlignType.Right);
					break;
				case "Center":
					this.Align(AlignType.Center);
					break;
				case "Top":
					this.Align(AlignType.Top);
					break;
				case "Bottom":
					this.Align(AlignType.Bottom);
					break;
				case "Middle":
					this.Align(AlignType.Middle);
					break;
				default:
					break;
			}
		}

		private void rotateToolStripMenuItem1_Click(object sender, EventArgs e) {
			// Layout rotate turns every shape about the centre of all shapes, unlike the 90-degree
			// rotate of the selection.
			LayoutRotate();
		}

		private void centerToolStripMenuItem_Click(object sender, EventArgs e) {
			MoveLayoutToCenterOfContainer();
		}
		#endregion

		/// <summary>
		/// Delete, rotate and copy need a selection, align needs at least two selected shapes, and
		/// paste needs a non-empty clipboard.
		/// </summary>
		private void _cmsPatternMenu_Opening(object sender, CancelEventArgs e) {
			if (SelectedShapes().Count == 0) {
				deleteToolStripMenuItem.Enabled = false;
				rotateToolStripMenuItem.Enabled = false;
				copyToolStripMenuItem.Enabled = false;
			} else {
				deleteToolStripMenuItem.Enabled = true;
				rotateToolStripMenuItem.Enabled = true;
				copyToolStripMenuItem.Enabled = true;
			}
			alignToolStripMenuItem.Enabled = (SelectedShapes().Count >= 2) ? true : false;
			pasteToolStripMenuItem.Enabled = (ClipBoardList.Count > 0) ? true : false;

		}

		#region NCT operating functions

		/// <summary>
		/// Turns a shape by 180 degrees, as two 90-degree turns about its centre, when its Rot and
		/// the flags call for the opposite facing. Here that is Rot 0 with back only, 180 with
		/// front only, 90 with left only, or 270 with right only; other Rot values are untouched.
		/// </summary>
		private void FacingFront(List<BaseShape> Front, bool bFront, bool bBack, bool bLeft, bool bRight) {
			for (int i = 0; i < Front.Count; i++) {
				if ((Front[i].Rot == 0) && (bBack == true) && ((bFront == false))) {
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
				} else if ((Front[i].Rot == 180) && (bBack == false) && (bFront == true)) {
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
				} else if ((Front[i].Rot == 90) && (bLeft == true) && (bRight == false)) {
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
				} else if ((Front[i].Rot == 270) && (bLeft == false) && (bRight == true)) {
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
					Front[i].Rotate(90, Front[i].CenterPoint.X, Front[i].CenterPoint.Y);
				}
			}
		}
		/// <summary>
		/// Same 180-degree turn with the conditions swapped: Rot 0 with front only, 180 with back
		/// only, 90 with right only, 270 with left only.
		/// </summary>
		private void FacingBack(List<BaseShape> Back, bool bFront, bool bBack, bool bLeft, bool bRight) {
			for (int i = 0; i < Back.Count; i++) {
				if ((Back[i].Rot == 0) && ((bBack == false) && (bFront == true))) {
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
				} else if ((Back[i].Rot == 180) && (bBack == true) && (bFront == false)) {
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
				} else if ((Back[i].Rot == 90) && (bLeft == false) && (bRight == true)) {
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
				} else if ((Back[i].Rot == 270) && ((bLeft == true) && (bRight == false))) {
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
					Back[i].Rotate(90, Back[i].CenterPoint.X, Back[i].CenterPoint.Y);
				}
			}
		}
		/// <summary>
		/// Turns shapes at Rot 0 with right only, 180 with left only, 90 with back only, or 270
		/// with front only.
		/// </summary>
		private void FacingLeft(List<BaseShape> Left, bool bFront, bool bBack, bool bLeft, bool bRight) {
			for (int i = 0; i < Left.Count; i++) {
				if ((Left[i].Rot == 0) && (bRight == true) && (bLeft == false)) {
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
				} else if ((Left[i].Rot == 180) && (bRight == false) && (bLeft == true)) {
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
				} else if ((Left[i].Rot == 90) && (bBack == true) && (bFront == false))
				{
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
				} else if ((Left[i].Rot == 270) && (bBack == false) && (bFront == true))
				{
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
					Left[i].Rotate(90, Left[i].CenterPoint.X, Left[i].CenterPoint.Y);
				}
			}
		}
		/// <summary>
		/// Turns shapes at Rot 0 with left only, 180 with right only, 90 with front only, or 270
		/// with back only.
		/// </summary>
		private void FacingRight(List<BaseShape> Right, bool bFront, bool bBack, bool bLeft, bool bRight) {
			for (int i = 0; i < Right.Count; i++) {
				if ((Right[i].Rot == 0) && (bRight == false) && (bLeft == true)) {
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
				} else if ((Right[i].Rot == 180) && (bRight == true) && (bLeft == false)) {
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
				} else if ((Right[i].Rot == 90) && (bBack == false) && (bFront == true)) {
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
				} else if ((Right[i].Rot == 270) && (bBack == true) && (bFront == false)) {
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
					Right[i].Rotate(90, Right[i].CenterPoint.X, Right[i].CenterPoint.Y);
				}
			}
		}

		/// <summary>
		/// Replaces the layout's item areas with one area per shape, in m_allShapes order, carrying
		/// pick order and accepted state. Millimetres become metres, y is flipped back and rotation
		/// returns to radians with its sign reversed.
		/// </summary>
		public void ApplyPatternLayoutChanges() {
			m_currentLayout.ItemAreas.Clear();
			SizeF patternBaseScreen = new SizeF((float)m_currentLayout.PatternBase.x, (float)m_currentLayout.PatternBase.y);
			for (int i = 0; i < m_allShapes.Count; i++) {
				ItemArea newItemA = null;
				if (m_allShapes[i] is ContainerBox) {
					if ((m_allShapes[i] as ContainerBox).Pattern.UsedContainer != null) {
						// A pattern with no used container gets a fresh Container item sized by
						// its pattern base.
						newItemA = new ItemArea((m_allShapes[i] as ContainerBox).Pattern.UsedContainer, m_allShapes[i].Order);
					} else {
						newItemA = new ItemArea(new Item(eItemType.Container){ Size = (m_allShapes[i] as ContainerBox).Pattern.PatternBase }, m_allShapes[i].Order);
					}
					newItemA.IsContainerPatternArea = true;
					newItemA.ContainerPatternId = (m_allShapes[i] as ContainerBox).Pattern.ID;
				} else {
					newItemA = new ItemArea(m_allShapes[i].Item, m_allShapes[i].Order);
				}
				newItemA.Accepted = m_allShapes[i].Accepted;
				// Rectangle shapes store all four corners, each with PosZ as z. UpdatePointsByP0
				// then runs on the area.
				if (m_allShapes[i] is IHasRect) {
					Rect r = (m_allShapes[i] as IHasRect).CurrentRect;
					PointF p0 = r.p0;
					PointF p1 = r.p1;
					PointF p2 = r.p2;
					PointF p3 = r.p3;
					BasicMath.YFlipPoint(patternBaseScreen, ref p0);
					BasicMath.YFlipPoint(patternBaseScreen, ref p1);
					BasicMath.YFlipPoint(patternBaseScreen, ref p2);
					BasicMath.YFlipPoint(patternBaseScreen, ref p3);

					newItemA.Rot = -Helper.ConvertFromAngleToRad(m_allShapes[i].RotAngle);
					
					newItemA.P0 = new Vector3(p0.X / 1000.0, p0.Y / 1000.0, m_allShapes[i].PosZ / 1000.0);
					newItemA.P1 = new Vector3(p1.X / 1000.0, p1.Y / 1000.0, m_allShapes[i].PosZ / 1000.0);
					newItemA.P2 = new Vector3(p2.X / 1000.0, p2.Y / 1000.0, m_allShapes[i].PosZ / 1000.0);
				    newItemA.P3 = new Vector3(p3.X / 1000.0, p3.Y / 1000.0, m_allShapes[i].PosZ / 1000.0);
					newItemA.UpdatePointsByP0();
				} else if (m_allShapes[i] is IHasCirc) {
					Circ c = (m_allShapes[i] as IHasCirc).CurrentCirc;
					PointF point = new PointF(c.X, c.Y);
					BasicMath.YFlipPoint(patternBaseScreen, ref point);

					newItemA.Rot = -Helper.ConvertFromAngleToRad(m_allShapes[i].RotAngle);
					newItemA.P0 = new Vector3(point.X/1000.0, point.Y/1000.0, m_allShapes[i].PosZ/1000.0);
				}
				m_currentLayout.ItemAreas.Add(newItemA);
			}
			// Area indices are refreshed after the whole list is rebuilt.
			m_currentLayout.ItemAreas.UpdateItemAreaIndex();
		}

		/// <summary>
		/// Uses the same zoom step as the mouse wheel: a positive value zooms in by 5% and anything
		/// else zooms out.
		/// </summary>
		public void RotSelectPlaceGroup(int val) {
			if (val > 0) {
				m_zoom *= 105.0 / 100;
			} else {
				m_zoom /= 105.0 / 100;
			}
			this.Invalidate();
		}
		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;
		private ContextMenuStrip _cmsPatternMenu;
		private ToolStripMenuItem addToolStripMenuItem;
		private ToolStripMenuItem deleteToolStripMenuItem;
		private ToolStripMenuItem rotateToolStripMenuItem;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem pasteToolStripMenuItem;
		private ToolStripMenuItem layoutToolStripMenuItem;
		private ToolStripMenuItem rotateToolStripMenuItem1;
		private ToolStripMenuItem centerToolStripMenuItem;
		private ToolStripMenuItem alignToolStripMenuItem;
		private ToolStripMenuItem leftToolStripMenuItem;
		private ToolStripMenuItem centerToolStripMenuItem1;
		private ToolStripMenuItem rightToolStripMenuItem;
		private ToolStripMenuItem topToolStripMenuItem;
		private ToolStripMenuItem middleToolStripMenuItem;
		private ToolStripMenuItem bottomToolStripMenuItem;

		/// <summary>
		/// Disposes the designer components, which include the context menu.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires the paint, size, key and mouse handlers and builds the context menu. The six align
		/// entries all share one click handler, and the wheel handler is attached in the
		/// constructor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this._cmsPatternMenu = new ContextMenuStrip(this.components);
			this.addToolStripMenuItem = new ToolStripMenuItem();
			this.deleteToolStripMenuItem = new ToolStripMenuItem();
			this.rotateToolStripMenuItem = new ToolStripMenuItem();
			this.copyToolStripMenuItem = new ToolStripMenuItem();
			this.pasteToolStripMenuItem = new ToolStripMenuItem();
			this.layoutToolStripMenuItem = new ToolStripMenuItem();
			this.rotateToolStripMenuItem1 = new ToolStripMenuItem();
			this.centerToolStripMenuItem = new ToolStripMenuItem();
			this.alignToolStripMenuItem = new ToolStripMenuItem();
			this.leftToolStripMenuItem = new ToolStripMenuItem();
			this.centerToolStripMenuItem1 = new ToolStripMenuItem();
			this.rightToolStripMenuItem = new ToolStripMenuItem();
			this.topToolStripMenuItem = new ToolStripMenuItem();
			this.middleToolStripMenuItem = new ToolStripMenuItem();
			this.bottomToolStripMenuItem = new ToolStripMenuItem();
			this._cmsPatternMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// _cmsPatternMenu
			// 
			this._cmsPatternMenu.Items.AddRange(new ToolStripItem[] {
				this.addToolStripMenuItem,
				this.deleteToolStripMenuItem,
				this.rotateToolStripMenuItem,
				this.copyToolStripMenuItem,
				this.pasteToolStripMenuItem,
				this.layoutToolStripMenuItem,
				this.alignToolStripMenuItem});
			this._cmsPatternMenu.Name = "contextMenuStrip1";
			this._cmsPatternMenu.Size = new Size(108, 158);
			this._cmsPatternMenu.Opening += new CancelEventHandler(this._cmsPatternMenu_Opening);
			// 
			// addToolStripMenuItem
			// 
			this.addToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Add_Object_16;
			this.addToolStripMenuItem.Name = "addToolStripMenuItem";
			this.addToolStripMenuItem.Size = new Size(107, 22);
			this.addToolStripMenuItem.Text = "&Add";
			this.addToolStripMenuItem.Click += new EventHandler(this.addToolStripMenuItem_Click);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Delete_Object_16;
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new Size(107, 22);
			this.deleteToolStripMenuItem.Text = "&Delete";
			this.deleteToolStripMenuItem.Click += new EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// rotateToolStripMenuItem
			// 
			this.rotateToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Shape_Rotate_16;
			this.rotateToolStripMenuItem.Name = "rotateToolStripMenuItem";
			this.rotateToolStripMenuItem.Size = new Size(107, 22);
			this.rotateToolStripMenuItem.Text = "&Rotate";
			this.rotateToolStripMenuItem.Click += new EventHandler(this.rotateToolStripMenuItem_Click);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new Size(107, 22);
			this.copyToolStripMenuItem.Text = "&Copy";
			this.copyToolStripMenuItem.Click += new EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.Size = new Size(107, 22);
			this.pasteToolStripMenuItem.Text = "&Paste";
			this.pasteToolStripMenuItem.Click += new EventHandler(this.pasteToolStripMenuItem_Click);
			// 
			// layoutToolStripMenuItem
			// 
			this.layoutToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.rotateToolStripMenuItem1,
				this.centerToolStripMenuItem});
			this.layoutToolStripMenuItem.Name = "layoutToolStripMenuItem";
			this.layoutToolStripMenuItem.Size = new Size(107, 22);
			this.layoutToolStripMenuItem.Text = "&Layout";
			// 
			// rotateToolStripMenuItem1
			// 
			this.rotateToolStripMenuItem1.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Flip_Rotate_16;
			this.rotateToolStripMenuItem1.Name = "rotateToolStripMenuItem1";
			this.rotateToolStripMenuItem1.Size = new Size(109, 22);
			this.rotateToolStripMenuItem1.Text = "Rotate";
			this.rotateToolStripMenuItem1.Click += new EventHandler(this.rotateToolStripMenuItem1_Click);
			// 
			// centerToolStripMenuItem
			// 
			this.centerToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Flip_Center_16;
			this.centerToolStripMenuItem.Name = "centerToolStripMenuItem";
			this.centerToolStripMenuItem.Size = new Size(109, 22);
			this.centerToolStripMenuItem.Text = "Center";
			this.centerToolStripMenuItem.Click += new EventHandler(this.centerToolStripMenuItem_Click);
			// 
			// alignToolStripMenuItem
			// 
			this.alignToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.leftToolStripMenuItem,
				this.centerToolStripMenuItem1,
				this.rightToolStripMenuItem,
				this.topToolStripMenuItem,
				this.middleToolStripMenuItem,
				this.bottomToolStripMenuItem});
			this.alignToolStripMenuItem.Name = "alignToolStripMenuItem";
			this.alignToolStripMenuItem.Size = new Size(107, 22);
			this.alignToolStripMenuItem.Text = "Align";
			// 
			// leftToolStripMenuItem
			// 
			this.leftToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Align_Lefts_16;
			this.leftToolStripMenuItem.Name = "leftToolStripMenuItem";
			this.leftToolStripMenuItem.Size = new Size(114, 22);
			this.leftToolStripMenuItem.Text = "Left";
			this.leftToolStripMenuItem.Click += new EventHandler(this.leftToolStripMenuItem_Click);
			// 
			// centerToolStripMenuItem1
			// 
			this.centerToolStripMenuItem1.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Align_Centers_16;
			this.centerToolStripMenuItem1.Name = "centerToolStripMenuItem1";
			this.centerToolStripMenuItem1.Size = new Size(114, 22);
			this.centerToolStripMenuItem1.Text = "Center";
			this.centerToolStripMenuItem1.Click += new EventHandler(this.leftToolStripMenuItem_Click);
			// 
			// rightToolStripMenuItem
			// 
			this.rightToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Align_Rights_16;
			this.rightToolStripMenuItem.Name = "rightToolStripMenuItem";
			this.rightToolStripMenuItem.Size = new Size(114, 22);
			this.rightToolStripMenuItem.Text = "Right";
			this.rightToolStripMenuItem.Click += new EventHandler(this.leftToolStripMenuItem_Click);
			// 
			// topToolStripMenuItem
			// 
			this.topToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Align_Tops_16;
			this.topToolStripMenuItem.Name = "topToolStripMenuItem";
			this.topToolStripMenuItem.Size = new Size(114, 22);
			this.topToolStripMenuItem.Text = "Top";
			this.topToolStripMenuItem.Click += new EventHandler(this.leftToolStripMenuItem_Click);
			// 
			// middleToolStripMenuItem
			// 
			this.middleToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Align_Middles_16;
			this.middleToolStripMenuItem.Name = "middleToolStripMenuItem";
			this.middleToolStripMenuItem.Size = new Size(114, 22);
			this.middleToolStripMenuItem.Text = "Middle";
			this.middleToolStripMenuItem.Click += new EventHandler(this.leftToolStripMenuItem_Click);
			// 
			// bottomToolStripMenuItem
			// 
			this.bottomToolStripMenuItem.Image = global::PickMasterPP.GraphicDraw.Properties.Resources.Ctrl_Align_Bottoms_16;
			this.bottomToolStripMenuItem.Name = "bottomToolStripMenuItem";
			this.bottomToolStripMenuItem.Size = new Size(114, 22);
			this.bottomToolStripMenuItem.Text = "Bottom";
			this.bottomToolStripMenuItem.Click += new EventHandler(this.leftToolStripMenuItem_Click);
			// 
			// TwoDDrawingControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			this.DoubleBuffered = true;
			this.Name = "TwoDDrawingControl";
			this.Size = new Size(328, 271);
			this.SizeChanged += new EventHandler(this.TwoDDrawingControl_SizeChanged);
			this.Paint += new PaintEventHandler(this.TwoDDrawingControl_Paint);
			this.KeyDown += new KeyEventHandler(this.TwoDDrawingControl_KeyDown);
			this.KeyUp += new KeyEventHandler(this.TwoDDrawingControl_KeyUp);
			this.MouseDown += new MouseEventHandler(this.TwoDDrawingControl_MouseDown);
			this.MouseMove += new MouseEventHandler(this.TwoDDrawingControl_MouseMove);
			this.MouseUp += new MouseEventHandler(this.TwoDDrawingControl_MouseUp);
			this._cmsPatternMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
