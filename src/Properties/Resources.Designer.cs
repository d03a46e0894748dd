using System.Drawing;
using System.Resources;

namespace ReportManager.Properties
{
    /// <summary>
    /// Строго типизированный доступ к ресурсам программы (Properties/Resources.resx)
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("ReportManager.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static Icon print { get { return (Icon) ResourceManager.GetObject("print"); } }
        internal static Icon print_xls { get { return (Icon) ResourceManager.GetObject("print_xls"); } }
        internal static Icon print_oo { get { return (Icon) ResourceManager.GetObject("print_oo"); } }
        internal static Icon print_e { get { return (Icon) ResourceManager.GetObject("print_e"); } }
        internal static Bitmap excel { get { return (Bitmap) ResourceManager.GetObject("excel"); } }
        internal static Bitmap openoffice { get { return (Bitmap) ResourceManager.GetObject("openoffice"); } }
        internal static Bitmap html { get { return (Bitmap) ResourceManager.GetObject("html"); } }
    }
}
