/*
 * A 20 by 20 button showing the lookup image. Its Text hides the base property, reading as empty
 * and ignoring writes, but only through a LookupButton reference.
 */
using System.Drawing;
using System.Windows.Forms;
using Telrirex.Framework.Resources;

namespace Telrirex.Framework.Forms
{
    internal partial class LookupButton : Button
    {
        public new string Text
        {
            get { return string.Empty; }
            set { }
        }

        public LookupButton()
            : base()
        {
            InitializeComponent();
            this.Image = (Image)FrameworkResources.LookupImage;
            this.BackgroundImageLayout = ImageLayout.Center;
            this.UseVisualStyleBackColor = false;

            this.Size = new Size(20, 20);
        }
    }
}
