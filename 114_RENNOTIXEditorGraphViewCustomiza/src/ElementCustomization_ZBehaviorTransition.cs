/*
 * Draws a transition element as connecting lines in the graph underlay: one green line from each
 * entity listed in m_aFrom into this element's centre, and one arrowed line from that centre out
 * to the entity in m_rTo. Each line runs between one element's centre and the point where it
 * crosses the other element's frame, grown by 10 on every side; LineIntersectsRect and
 * FindLineIntersection find that point. The visible bounds are widened by 1000 on each side, pins
 * show only while the element is selected, and the name header includes the type. A single context
 * menu, built once and shared by all instances, lists the keys of types plus an Expose2 item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Editor.Model;
using System.Drawing;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using System.Windows.Forms;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    class ElementCustomization_ZBehaviorTransition : ElementCustomizationBase
    {
        /// <summary>
        /// Static, so the first instance builds the menu and later instances reuse it.
        /// </summary>
        static ContextMenuStrip contextMenu;

        /// <summary>
        /// Menu entries come from these keys. TypeChangedHandler maps a clicked item's text back
        /// through this table, so each item's text must stay equal to a key.
        /// </summary>
        Dictionary<string, string> types = new Dictionary<string, string>()
        {
            {"Duration", "asdad"},
            {"Custom", "asdad"}
        };

        public ElementCustomization_ZBehaviorTransition(ElementGadgetCustomizationData data)
            : base(data)
        {

            // The menu is built only when no instance has built it yet.
            if (contextMenu == null)
            {
                contextMenu = new ContextMenuStrip();
                {
                    ToolStripDropDownMenu test = new ToolStripDropDownMenu();
                    test.Text = "Change Type";
                    // Adds one item per key, in dictionary enumeration order, straight onto the
                    // context menu.
                    foreach(KeyValuePair<string, string> pair in types)
                    {
                        ToolStripMenuItem menuItem = new ToolStripMenuItem();
                        menuItem.Text = pair.Key;
                        menuItem.Click += TypeChangedHandler;
                        contextMenu.Items.Add(menuItem);
                    }
                }
                {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem();
                    menuItem.Text = "Expose2";
                    contextMenu.Items.Add(menuItem);
                    // Lays out the menu once all its items are added.
                    contextMenu.PerformLayout();
                }
            }
        }

        private void TypeChangedHandler(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;

            if (menuItem != null)
            {
                // The Dictionary indexer throws KeyNotFoundException if the text is not a key of
                // types.
                string value = types[menuItem.Text];
                new EntityType(value);
            }
        }
        

        public override bool ShowPins
        {
            // Pins show only while this element is among the graph control's selected elements.
            get { return data.GraphControl.SelectedElements.Contains(data.Element); }
        }

        public override bool ShowTypeInNameHeader
        {
            get
            {
                return true;
            }
        }

        public override RectangleF ExpandVisibleBounds(RectangleF visibleBounds)
        {
            // Grows the rectangle by 1000 on each side. For example, a 100 by 50 frame becomes
            // 2100 by 2050, with its corner moved by -1000 on both axes.
            visibleBounds.Inflate(new SizeF(1000, 1000));
            return visibleBounds;
        }

        public override void DrawCustomElementFace(Graphics g)
        {
            
        }

        /// <summary>
        /// Tests the segment p1 to p2 against the top, right, bottom and left edges in that order
        /// and stops at the first hit. As a result, result holds the crossing on the first edge
        /// tested, not necessarily the one nearest p1. When no edge is crossed, result is left
        /// unchanged.
        /// </summary>
        public bool LineIntersectsRect(PointF p1, PointF p2, RectangleF r, ref PointF result)
        {
            if (FindLineIntersection(p1, p2, new PointF(r.X, r.Y), new PointF(r.X + r.Width, r.Y), ref result))
                return true;
            if (FindLineIntersection(p1, p2, new PointF(r.X + r.Width, r.Y), new PointF(r.X + r.Width, r.Y + r.Height), ref result))
                return true;
            if (FindLineIntersection(p1, p2, new PointF(r.X + r.Width, r.Y + r.Height), new PointF(r.X, r.Y + r.Height), ref result))
                return true;
            if (FindLineIntersection(p1, p2, new PointF(r.X, r.Y + r.Height), new PointF(r.X, r.Y), ref result))
                return true;

            return false;
        }

        public bool FindLineIntersection(PointF start1, PointF end1, PointF start2, PointF end2, ref PointF result)
        {
            // This is the cross product of the two direction vectors; zero means the segments are
            // parallel or collinear, which is reported as no intersection.
            float denom = ((end1.X - start1.X) * (end2.Y - start2.Y)) - ((end1.Y - start1.Y) * (end2.X - start2.X));
            if (denom == 0)
            {
                return false;
            }
            float numer = ((start1.Y - start2.Y) * (end2.X - start2.X)) - ((start1.X - start2.X) * (end2.Y - start2.Y));
            // r and s are the fractions along the first and second segment where the two lines
            // meet. For example, (0,0)-(2,2) against (0,2)-(2,0) gives a denom of -8 and both
            // numerators of -4, so r = s = 0.5 and the result is (1,1).
            float r = numer / denom;

            float numer2 = ((start1.Y - start2.Y) * (end1.X - start1.X)) - ((start1.X - start2.X) * (end1.Y - start1.Y));
            float s = numer2 / denom;

            // Both segments must contain the meeting point; since 0 and 1 are accepted, touching
            // an endpoint counts as a hit.
            if ((r < 0 || r > 1) || (s < 0 || s > 1))
            {
                return false;
            }

            // Find intersection point
            result.X = (float)(start1.X + (r * (end1.X - start1.X)));
            result.Y = (float)(start1.Y + (r * (end1.Y - start1.Y)));
            return true;
        }

        public override void DrawCustomUnderlay(Graphics g)
        {
            // GetElementFrameBounds returns a nullable rectangle, and .Value requires it to hold
            // one.
            RectangleF elementBounds = data.GraphControl.GetElementFrameBounds(data.Element).Value;
            PointF centerElement = new PointF(elementBounds.Left + (elementBounds.Width * 0.5f),
                    elementBounds.Top + (elementBounds.Height * 0.5f));

            //Input Lines
            List<EntityReference> from_entities = (List<EntityReference>)data.Entity.GetPropertyValue("m_aFrom");
            // m_aFrom must hold a List of EntityReference or null; null draws no input lines.
            if (from_entities != null)
            {
                foreach (EntityReference reference in from_entities)
                {
                    if (reference != null)
                    {
                        Entity entity = data.Entity.Scene.FindEntity(reference);
                        // Entities with no graph element in this view are skipped.
                        var graphElement = data.Provider.GetGraphElementFromEntity(entity);
                        if (graphElement != null)
                        {
                            RectangleF bounds = data.GraphControl.GetElementFrameBounds(graphElement).Value;
                            PointF center = new PointF(bounds.Left + (bounds.Width * 0.5f),
                                bounds.Top + (bounds.Height * 0.5f));

                            // Growing the source frame by 10 makes the line start 10 units outside
                            // it. result starts at the source centre and stays there when no edge
                            // is crossed, for example when this element's centre lies inside the
                            // grown frame.
                            bounds.Inflate(10, 10);
                            PointF result = center;
                            LineIntersectsRect(center, centerElement, bounds, ref result);

                            PointF[] points = new PointF[2];
                            points[0] = result;
                            points[1] = centerElement;

                            // The line blends from dark green at the source to green at this
                            // element, 8 wide with square caps; DrawCurve through two points draws
                            // a straight segment.
                            var brush = new System.Drawing.Drawing2D.LinearGradientBrush(points[0], points[1], Color.DarkGreen, Color.Green);
                            var pen = new Pen(brush, 8);
                            pen.StartCap = System.Drawing.Drawing2D.LineCap.Square;
                            pen.EndCap = System.Drawing.Drawing2D.LineCap.Square;

                            g.DrawCurve(pen, points);
                        }
                    }
                }
            }

            //Output Lines
            EntityReference to_entity = (EntityReference)data.Entity.GetPropertyValue("m_rTo");
            // A missing reference, or an entity not found in the scene, draws no output line.
            Entity toEntity = to_entity != null ? data.Entity.Scene.FindEntity(to_entity) : null;
            if (toEntity != null)
            {
                var graphElement = data.Provider.GetGraphElementFromEntity(toEntity);
                if (graphElement != null)
                {
                    RectangleF bounds = data.GraphControl.GetElementFrameBounds(graphElement).Value;
                    PointF center = new PointF(bounds.Left + (bounds.Width * 0.5f),
                        bounds.Top + (bounds.Height * 0.5f));

                    bounds.Inflate(10, 10);
                    PointF result = center;
                    // The segment runs the other way than in the input case, from this centre to
                    // the target centre. The crossing becomes the end point, so the arrow stops 10
                    // units outside the target frame.
                    LineIntersectsRect(centerElement, center, bounds, ref result);

                    PointF[] points = new PointF[2];
                    points[0] = centerElement;
                    points[1] = result;

                    var brush = new System.Drawing.Drawing2D.LinearGradientBrush(points[0], points[1], Color.Green, Color.LightGreen);
                    var pen = new Pen(brush, 8);
                    pen.StartCap = System.Drawing.Drawing2D.LineCap.Square;
                    // The arrow end cap marks the direction toward the target.
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;

                    g.DrawCurve(pen, points);
                }
            }
        }

    }
}
