/*
 * Panel that shows its background image centred and scrolls when the image is larger than the
 * panel.
 */
using System.Windows.Forms;
using System.Drawing;

namespace HPControls
{
    //see https://stackoverflow.com/questions/52169/panel-resources-for-windows-forms-c-sharp?rq=1
    public class HPPicturePanel: Panel
    {
        public HPPicturePanel()
            :base()
        {
            DoubleBuffered = true;
            AutoScroll = true;
            BackgroundImageLayout = ImageLayout.Center;
        }
        
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set
            {
                base.BackgroundImage = value;
                
                // The scroll range follows the image size; a null image leaves the previous
                // minimum size in place.
                if (value != null)
                    AutoScrollMinSize = value.Size;
            }
        }
    }
}
