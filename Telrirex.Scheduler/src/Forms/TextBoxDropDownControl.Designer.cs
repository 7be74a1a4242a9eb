using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Telrirex.Scheduler.Forms
{
    internal class TextBoxDropDownControl : Control
    {
        private System.ComponentModel.IContainer components = null;
        private ComboBoxState ArrowState { get; set; }

        private ButtonState ButtonState { get; set; }

        private ComboBoxState TextBoxState { get; set; }

        private Rectangle ArrowBounds
        {
            get
            {
                return new Rectangle(Width - SystemInformation.VerticalScrollBarWidth - 2, 2, SystemInformation.VerticalScrollBarWidth, Height - 4);
            }
        }

        /// <summary>
        /// Default control (Exactly like ComboBox control class does)
        /// </summary>
        public TextBoxDropDownControl()
        {
            InitializeComponent();
            LostFocus += TextBoxDropDownControl_LostFocus;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (ComboBoxRenderer.IsSupported)
            {
                PaintComboBoxWithVisualStyles(pe.Graphics);
            }
            else
            {
                PaintComboBoxWithoutVisualStyles(pe.Graphics);
            }

            PaintText(pe.Graphics);
            base.OnPaint(pe);
        }

        private void PaintComboBoxWithVisualStyles(Graphics g)
        {
            ComboBoxRenderer.DrawTextBox(g, ClientRectangle, TextBoxState);

            if (Enabled == false)
            {
                g.FillRectangle(SystemBrushes.Control, ClientRectangle);
                g.DrawRectangle(SystemPens.InactiveBorder, 0, 0, Width - 1, Height - 1);
            }

            ComboBoxRenderer.DrawDropDownButton(g, ArrowBounds, ArrowState);

            if (Focused)
            {
                g.FillRectangle(SystemBrushes.Highlight, GetTextBoxClientArea());
            }
        }

        private void PaintComboBoxWithoutVisualStyles(Graphics g)
        {
            Brush backgroundBrush = Enabled ? Brushes.White : SystemBrushes.Control;
            g.FillRectangle(backgroundBrush, ClientRectangle);
            ControlPaint.DrawBorder3D(g, ClientRectangle, Border3DStyle.Sunken);
            ControlPaint.DrawComboButton(g, ArrowBounds, ButtonState);

            if (Focused)
            {
                g.FillRectangle(SystemBrushes.Highlight, GetTextBoxClientArea());
            }
        }

        private void PaintText(Graphics g)
        {
            Brush fillBrush = SystemBrushes.ControlText;

            if (Focused)
            {
                fillBrush = SystemBrushes.HighlightText;
            }
            else if (Enabled == false)
            {
                fillBrush = SystemBrushes.GrayText;
            }
            g.DrawString(Text, SystemFonts.DefaultFont, fillBrush, GetTextBoxClientArea());
        }

        private Rectangle GetTextBoxClientArea()
        {
            int width = ClientRectangle.Width - Padding.Left - Padding.Right - ArrowBounds.Width;
            int height = ClientRectangle.Height - Padding.Top - Padding.Bottom;
            return new Rectangle(Padding.Left, Padding.Top, width, height);
        }

        private void TextBoxDropDownControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (Application.RenderWithVisualStyles)
            {
                ArrowState = ComboBoxState.Hot;
                Invalidate(ArrowBounds);
            }
        }

        private void TextBoxDropDownControl_MouseLeave(object sender, EventArgs e)
        {
            if (Application.RenderWithVisualStyles)
            {
                ArrowState = ComboBoxState.Normal;
                Invalidate(ArrowBounds);
            }
        }

        private void TextBoxDropDownControl_MouseDown(object sender, MouseEventArgs e)
        {
            ButtonState = ButtonState.Pushed;
            ArrowState = ComboBoxState.Pressed;
            Invalidate(ArrowBounds);
        }

        private void TextBoxDropDownControl_MouseUp(object sender, MouseEventArgs e)
        {
            ButtonState = ButtonState.Normal;
            ArrowState = ComboBoxState.Normal;
            Invalidate(ArrowBounds);
        }

        private void TextBoxDropDownControl_MouseClick(object sender, MouseEventArgs e)
        {
            Focus();
            Invalidate();
        }

        private void TextBoxDropDownControl_LostFocus(object sender, System.EventArgs e)
        {
            Invalidate();
        }

        private void TextBoxDropDownControl_EnabledChanged(object sender, System.EventArgs e)
        {
            if (Enabled == false)
            {
                ArrowState = ComboBoxState.Disabled;
                ButtonState = ButtonState.Inactive;
                TextBoxState = ComboBoxState.Disabled;
            }
            else
            {
                ArrowState = ComboBoxState.Normal;
                ButtonState = ButtonState.Normal;
                TextBoxState = ComboBoxState.Normal;
            }
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Padding = new System.Windows.Forms.Padding(3);
            // 
            // TextBoxDropDown
            // 
            this.MouseLeave += TextBoxDropDownControl_MouseLeave;
            this.MouseMove += TextBoxDropDownControl_MouseMove;
            this.MouseClick += TextBoxDropDownControl_MouseClick;
            this.MouseDown += TextBoxDropDownControl_MouseDown;
            this.MouseUp += TextBoxDropDownControl_MouseUp;
            this.EnabledChanged += TextBoxDropDownControl_EnabledChanged;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
