using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.SoundSystem;
using Engine.EntitySystem;
using Engine.PhysicsSystem;
using Engine.MapSystem;

namespace GameEntities
{
    /// <summary>
    /// A single instance of this text box is added to the screen controls and acts as the mouse
    /// tooltip. Static state makes sure only one is created and that it is re-created after
    /// detaching. Each tick it waits for the mouse to stay still for the configured delay. It then
    /// searches the screen control tree for a control whose name or text matches a tooltip entry.
    /// </summary>
    public class TooltipBox : ETextBox
    {
        static TooltipBox()
        {
        }

        enum Mode
        {
            none,
            prepare,
            activated,
        }

        static List<TooltipType> tooltipTypes;
        static float tooltipDelay;
        /// <summary>
        /// Starts at none; Initialize moves it to prepare, and Instance_Tick moves it to activated
        /// once the box exists.
        /// </summary>
        static Mode mode;

        Vec2 mousePosition;
        float tooltipShowTime;
        bool tooltipFound;
        int _count;
        EControl c_nextTooltip;

        /// <summary>
        /// Repeated calls return early once mode has left none. In the map or resource editor, mode
        /// becomes prepare but no tick handler is added, so no box is ever created there.
        /// </summary>
        public static void Initialize()
        {
            if (mode != Mode.none)
            {
                return;
            }

            mode = Mode.prepare;

            if (EngineApp.Instance.IsMapEditor)
            {
                return;
            }

            if (EngineApp.Instance.IsResourceEditor)
            {
                return;
            }

            EngineApp.Instance.Tick += new EngineApp.TickDelegate(Instance_Tick);
        }

        /// <summary>
        /// Waits until ScreenControlManager exists. The delay comes from the first TooltipType's
        /// Latency, or 0 if there is none. Removing a new delegate works because delegates compare
        /// equal by target and method.
        /// </summary>
        static void Instance_Tick(float e)
        {
            if (mode != Mode.prepare)
            {
                return;
            }

            if (ScreenControlManager.Instance != null)
            {
                mode = Mode.activated;
                tooltipDelay = EntityTypes.Instance.Types.OfType<TooltipType>().Select(t => t.Latency).FirstOrDefault();
                ScreenControlManager.Instance.Controls.Add(new TooltipBox());
                EngineApp.Instance.Tick -= new EngineApp.TickDelegate(Instance_Tick);
            }
        }

        protected override void OnDetach()
        {
            // Re-arms creation so a fresh box is added on a later tick.
            mode = Mode.prepare;
            EngineApp.Instance.Tick += new EngineApp.TickDelegate(Instance_Tick);
            base.OnDetach();
        }

        protected override void OnResize()
        {
            base.OnResize();

            // Only repositions after UpdateTooltip has set tooltipFound, and clears it so later
            // resizes leave the box in place.
            if (!tooltipFound)
            {
                return;
            }

            tooltipFound = false;

            // Centres the box horizontally on the mouse and places it one box-height above the
            // mouse.
            Position = new ScaleValue(ScaleType.Screen,
                 AspectRatio.Correct(EngineApp.Instance.MousePosition, false) + new Vec2(-0.5f, -1.0f) * GetScreenSize());
        }
        
        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            if (GameMap.Instance == null)
            {
                return;
            }

            if (GameMap.Instance.GameTypeHandler == null)
            {
                return;
            }

            // Any mouse movement restarts the countdown and clears the text. For example, with
            // Time 10 and a delay of 0.5, the search runs on the first tick after Time passes
            // 10.5.
            if (mousePosition != EngineApp.Instance.MousePosition)
            {
                mousePosition = EngineApp.Instance.MousePosition;
                tooltipShowTime = ScreenControlManager.Instance.Time + tooltipDelay;
                Text = null;
            }

            if (c_nextTooltip != null)
            {
                // The sum of screen-level and window-level control counts changes when controls
                // are added or removed, so the shown tooltip is dropped.
                if (_count != ScreenControlManager.Instance.Controls.Count + c_nextTooltip.Controls.Count)
                {
                    _count = ScreenControlManager.Instance.Controls.Count + c_nextTooltip.Controls.Count;
                    Text = null;
                }
            }

            if (string.IsNullOrEmpty(Text))
            {
                Text = null;
                Visible = false;
                // Parks the hidden box at the screen's far corner.
                Position = new ScaleValue(ScaleType.Screen, new Vec2(1.0f, 1.0f));
            }
            else if (!Visible)
            {
                Visible = true;
            }

            // Zero means no search is pending, and it is reset to zero after each search.
            if (tooltipShowTime == 0)
            {
                return;
            }

            if (tooltipShowTime - ScreenControlManager.Instance.Time < 0)
            {
                UpdateTooltip();
                tooltipShowTime = 0;
            }
        }

        void UpdateTooltip()
        {
            // Tries every tooltip entry in order and stops at the first that produces text.
            // tooltipFound is cleared before each walk so the walk can run.
            tooltipTypes = EntityTypes.Instance.Types.OfType<TooltipType>().ToList();
            foreach (TooltipType tooltipType in tooltipTypes)
            {
                foreach (TooltipType.TooltipWindowCollectionItem windowItem in tooltipType.Windows)
                {
                    foreach (TooltipType.TooltipWindowCollectionItem.TooltipCollectionItem tooltip in windowItem.Tooltips)
                    {
                        tooltipFound = false;
                        c_nextTooltip = null;

                        TooltipActivate(ScreenControlManager.Instance, null, windowItem, tooltip);

                        tooltipFound = true;

                        if (!string.IsNullOrEmpty(Text))
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk. old carries the nearest GeneralWindow above the current control. A
        /// match needs the entry's ID to equal the control's Name or Text, and the entry's
        /// WindowClass to equal that window's type name.
        /// </summary>
        void TooltipActivate(EControl overring, EControl old,
            TooltipType.TooltipWindowCollectionItem c_window,
            TooltipType.TooltipWindowCollectionItem.TooltipCollectionItem c_tooltip)
        {
            Engine.MathEx.Rect m_rect, m_rect2;

            if (!overring.Visible)
            {
                return;
            }

            if (tooltipFound)
            {
                return;
            }

            m_rect = AspectRatio.Correct(overring.GetScreenRectangle(), true);
            if (m_rect.IsContainsPoint(EngineApp.Instance.MousePosition))
            {
                if (c_tooltip.ID == overring.Name || c_tooltip.ID == overring.Text)
                {
                    if (!string.IsNullOrEmpty(c_tooltip.Text) && old != null && c_window.WindowClass == old.GetType().Name)
                    {
                        Text = LanguageManager.Instance.Translate("", c_tooltip.Text);
                        c_nextTooltip = old;
                        _count = ScreenControlManager.Instance.Controls.Count + c_nextTooltip.Controls.Count;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Text))
            {
                return;
            }

            if (overring is GeneralWindow)
            {
                old = overring;
            }

            // Children are visited from the highest index down, and the walk stops as soon as text
            // is set.
            for (int i = overring.Controls.Count - 1; i >= 0; i--)
            {
                TooltipActivate(overring.Controls[i], old, c_window, c_tooltip);

                if (!string.IsNullOrEmpty(Text))
                {
                    break;
                }
            }

            // A visible control that covers the mouse and contains the pointer sets tooltipFound.
            // That makes every later call in this pass return at once, so controls visited after
            // it cannot match.
            if (!overring.MouseCover)
            {
                return;
            }

            m_rect2 = AspectRatio.Correct(overring.GetScreenRectangle(), true);
            if (!m_rect2.IsContainsPoint(EngineApp.Instance.MousePosition))
            {
                return;
            }

            tooltipFound = true;
        }
    }
}
