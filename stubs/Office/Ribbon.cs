// Stand-in for VSTO's Microsoft.Office.Tools.Ribbon (RibbonBase, RibbonFactory, the ribbon controls) and Microsoft.Office.Core.RibbonControlSize.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; }
    }

    public class RibbonUIEventArgs : EventArgs { }

    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory) { Factory = factory; }
        public RibbonFactory Factory { get; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public event RibbonUIEventHandler Load;
        public event EventHandler Close;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
        public void BeginInit() { }
        public void EndInit() { }
        // What Office does when the ribbon is loaded / unloaded.
        public void PerformLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
        public void PerformClose() => Close?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// In VSTO this type is an interface that the Office runtime implements. Here it is a plain
    /// class, and each of its methods simply constructs a new stub control that starts with default
    /// property values.
    /// </summary>
    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
        public RibbonSplitButton CreateRibbonSplitButton() => new RibbonSplitButton();
        public RibbonGallery CreateRibbonGallery() => new RibbonGallery();
        public RibbonDropDown CreateRibbonDropDown() => new RibbonDropDown();
        public RibbonDropDownItem CreateRibbonDropDownItem() => new RibbonDropDownItem();
        public RibbonEditBox CreateRibbonEditBox() => new RibbonEditBox();
        public RibbonComboBox CreateRibbonComboBox() => new RibbonComboBox();
        public RibbonLabel CreateRibbonLabel() => new RibbonLabel();
    }

    /// <summary>
    /// In VSTO the ribbon controls are interfaces that the runtime implements. In this stub they
    /// are classes that can be constructed directly, and their Perform methods raise their events
    /// directly.
    /// </summary>
    public abstract class RibbonControl
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public Image Image { get; set; }
        public bool ShowLabel { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public string Description { get; set; }
        public Core.RibbonControlSize ControlSize { get; set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
        public void BeginInit() { }
        public void EndInit() { }

        public event RibbonControlEventHandler Click;
        protected void Raise(RibbonControlEventHandler handler) => handler?.Invoke(this, new RibbonControlEventArgs(this));
        // What a user's click on the control does in Office.
        public virtual void PerformClick() => Raise(Click);
    }

    public class RibbonTab : RibbonControl
    {
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonButton : RibbonControl { }

    public class RibbonToggleButton : RibbonControl
    {
        public bool Checked { get; set; }
        public override void PerformClick() { Checked = !Checked; base.PerformClick(); }
    }

    public class RibbonMenu : RibbonControl
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
        public event RibbonControlEventHandler ItemsLoading;
        public void PerformItemsLoading() => Raise(ItemsLoading);
    }

    public enum RibbonButtonType { Button = 0, ToggleButton = 1 }

    public class RibbonSplitButton : RibbonMenu
    {
        public bool Checked { get; set; }
        public RibbonButtonType ButtonType { get; set; }
        public override void PerformClick() { if (ButtonType == RibbonButtonType.ToggleButton) Checked = !Checked; base.PerformClick(); }
    }

    public class RibbonLabel : RibbonControl { }

    public class RibbonDropDownItem : RibbonControl { }

    public class RibbonDropDown : RibbonControl
    {
        public IList<RibbonDropDownItem> Items { get; } = new List<RibbonDropDownItem>();
        public IList<RibbonControl> Buttons { get; } = new List<RibbonControl>();
        private RibbonDropDownItem selected;
        // Office shows the first item of a drop-down until another is picked; a gallery has no such default.
        public RibbonDropDownItem SelectedItem
        {
            get => selected != null && Items.Contains(selected) ? selected : this is RibbonGallery || Items.Count == 0 ? null : Items[0];
            set => selected = value;
        }
        public int SelectedItemIndex
        {
            get => SelectedItem == null ? -1 : Items.IndexOf(SelectedItem);
            set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null;
        }
        public event RibbonControlEventHandler SelectionChanged;
        public event RibbonControlEventHandler ButtonClick;
        public event RibbonControlEventHandler ItemsLoading;
        // A user picks item from the list.
        public virtual void PerformSelect(RibbonDropDownItem item) { SelectedItem = item; Raise(SelectionChanged); }
        public void PerformButtonClick(RibbonControl button) => ButtonClick?.Invoke(button, new RibbonControlEventArgs(button));
        public void PerformItemsLoading() => Raise(ItemsLoading);
    }

    public class RibbonGallery : RibbonDropDown
    {
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
        // A gallery raises Click when the user picks an item.
        public override void PerformSelect(RibbonDropDownItem item) { SelectedItem = item; PerformClick(); }
    }

    public class RibbonEditBox : RibbonControl
    {
        public string Text { get; set; }
        public event RibbonControlEventHandler TextChanged;
        // A user types text and leaves the box.
        public void PerformTextChange(string text) { Text = text; Raise(TextChanged); }
    }

    public class RibbonComboBox : RibbonEditBox
    {
        public IList<RibbonDropDownItem> Items { get; } = new List<RibbonDropDownItem>();
        public bool ShowItemImage { get; set; } = true;
        public event RibbonControlEventHandler ItemsLoading;
        public void PerformItemsLoading() => Raise(ItemsLoading);
    }
}
