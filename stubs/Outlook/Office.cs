// Stand-in for the Office command bars (Microsoft.Office.Core) of Outlook 2003: Office can't run here.
// Only the members that the add-in calls, under their real names; the explorer window draws these bars.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoBarPosition { msoBarTop = 1, msoBarPopup = 5, msoBarMenuBar = 6 }
    public enum MsoBarProtection { msoBarNoProtection = 0, msoBarNoCustomize = 1 }
    public enum MsoButtonStyle { msoButtonCaption = 2 }

    public delegate void _CommandBarsEvents_OnUpdateEventHandler();
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : IEnumerable
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        internal CommandBars()
        {
            Add("Menu Bar", MsoBarPosition.msoBarMenuBar, true, false).Visible = true;
            Add("Context Menu", MsoBarPosition.msoBarPopup, false, false).Protection = MsoBarProtection.msoBarNoCustomize;
        }

        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;

        public CommandBar ActiveMenuBar { get { return bars.Find(b => b.Position == MsoBarPosition.msoBarMenuBar); } }

        /// <summary>A bar by its 1-based index or its name; null when no bar has that name.</summary>
        public CommandBar this[object Index]
        {
            // In this stub a name that no bar has gives null, while Office raises an error for an
            // unknown bar name.
            get { return Index is string ? bars.Find(b => b.Name == (string)Index) : bars[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new bar; like Office's, it is hidden until it is made visible.</summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            // This stub ignores MenuBar and Temporary; in Office, a true MenuBar makes the new bar
            // replace the active menu bar.
            CommandBar bar = new CommandBar(this, Name as string ?? "", Position is MsoBarPosition ? (MsoBarPosition)Position : MsoBarPosition.msoBarTop);
            bars.Add(bar);
            return bar;
        }

        internal void Remove(CommandBar bar) { bars.Remove(bar); }
        internal void RaiseOnUpdate() { if (OnUpdate != null) OnUpdate(); }
        public IEnumerator GetEnumerator() { return bars.ToArray().GetEnumerator(); }
    }

    public class CommandBar
    {
        private readonly CommandBars owner;
        private readonly CommandBarControls controls = new CommandBarControls();

        internal CommandBar(CommandBars owner, string name, MsoBarPosition position)
        {
            this.owner = owner;
            Name = name;
            Position = position;
        }

        public string Name { get; private set; }
        public MsoBarPosition Position { get; private set; }
        public bool Visible { get; set; }
        public MsoBarProtection Protection { get; set; }
        public CommandBarControls Controls { get { return controls; } }

        /// <summary>The first control that has the given type and tag (each given only when not Missing),
        /// visible ones only when Visible is true, inside popups too when Recursive is true.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            // This stub ignores the Id argument, though Office can find a control by its Id.
            return controls.Find(Type as MsoControlType?, Tag as string, true.Equals(Visible), true.Equals(Recursive));
        }

        public void Delete() { owner.Remove(this); }
    }

    public class CommandBarControls : IEnumerable
    {
        internal readonly List<CommandBarControl> List = new List<CommandBarControl>();

        /// <summary>A control by its 1-based index or its caption.</summary>
        public CommandBarControl this[object Index]
        {
            get { return Index is string ? List.Find(c => c.Caption == (string)Index) : List[Convert.ToInt32(Index) - 1]; }
        }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // This stub ignores Before, so the new control always goes last; Office inserts it
            // before the control at position Before when one is given.
            CommandBarControl control = MsoControlType.msoControlPopup.Equals(Type) ? (CommandBarControl)new CommandBarPopup() : new CommandBarButton();
            control.Owner = this;
            List.Add(control);
            return control;
        }

        internal CommandBarControl Find(MsoControlType? type, string tag, bool visibleOnly, bool recursive)
        {
            foreach (CommandBarControl control in List)
            {
                if (visibleOnly && !control.Visible)
                    continue;
                if ((type == null || control.Type == type) && (tag == null || control.Tag == tag))
                    return control;
                CommandBarPopup popup = control as CommandBarPopup;
                CommandBarControl found = recursive && popup != null ? popup.Controls.Find(type, tag, visibleOnly, true) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        public IEnumerator GetEnumerator() { return List.ToArray().GetEnumerator(); }
    }

    public abstract class CommandBarControl
    {
        internal CommandBarControls Owner;

        protected CommandBarControl()
        {
            Caption = "";
            Tag = "";
            Enabled = true;
            Visible = true;
        }

        public abstract MsoControlType Type { get; }
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool BeginGroup { get; set; }

        public void Delete(object Temporary) { Owner.List.Remove(this); }

        /// <summary>What a click on the control does.</summary>
        public virtual void Execute() { }
    }

    public class CommandBarButton : CommandBarControl
    {
        public override MsoControlType Type { get { return MsoControlType.msoControlButton; } }
        public MsoButtonStyle Style { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override void Execute()
        {
            bool cancel = false;
            if (Enabled && Click != null)
                Click(this, ref cancel);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        private readonly CommandBarControls controls = new CommandBarControls();
        public override MsoControlType Type { get { return MsoControlType.msoControlPopup; } }
        public CommandBarControls Controls { get { return controls; } }
    }
}
