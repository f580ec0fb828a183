// Stand-in for the OEM branding package: each image is loaded by name from the blank
// placeholder files in the oem folder beside the assembly.
using System.Drawing;
using System.IO;

namespace VideoOS.Common.Utilities.OemResource
{
    public class OemResourceItem
    {
    }

    public class OemResourceItemImage : OemResourceItem
    {
        public Image ResourceValue { get; private set; }

        public OemResourceItemImage(Image image)
        {
            ResourceValue = image;
        }
    }

    public class OemResourcePackage
    {
        public OemResourceItem GetResourceItem(string name)
        {
            string folder = Path.GetDirectoryName(typeof(OemResourcePackage).Assembly.Location);
            return new OemResourceItemImage(Image.FromFile(Path.Combine(folder, "oem", name + ".png")));
        }
    }
}
