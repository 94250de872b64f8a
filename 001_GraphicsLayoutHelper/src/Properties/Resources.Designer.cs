namespace GraphicsLayoutHelper.Properties
{
    /// <summary>
    /// Strongly typed access to the images of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("GraphicsLayoutHelper.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap PreView_Ok
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("PreView_Ok"); }
        }

        internal static System.Drawing.Bitmap arrow_print
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("arrow_print"); }
        }

        internal static System.Drawing.Bitmap help
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("help"); }
        }

        internal static System.Drawing.Bitmap img_help_gif
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("img_help_gif"); }
        }

        internal static System.Drawing.Bitmap img_help_people
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("img_help_people"); }
        }

        internal static System.Drawing.Bitmap loading_node_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("loading_node_icon"); }
        }

        internal static System.Drawing.Bitmap node_add_new_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("node_add_new_icon"); }
        }

        internal static System.Drawing.Bitmap node_formula_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("node_formula_icon"); }
        }

        internal static System.Drawing.Bitmap node_note_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("node_note_icon"); }
        }

        internal static System.Drawing.Bitmap notice_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("notice_icon"); }
        }

        internal static System.Drawing.Bitmap scan_icon2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("scan_icon2"); }
        }

        internal static System.Drawing.Bitmap software_quit
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("software_quit"); }
        }

        internal static System.Drawing.Bitmap software_quit_slip
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("software_quit_slip"); }
        }

        internal static System.Drawing.Bitmap software_quit_slip1
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("software_quit_slip1"); }
        }

        internal static System.Drawing.Bitmap tag_close_mouse_off
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tag_close_mouse_off"); }
        }

        internal static System.Drawing.Bitmap tag_close_mouse_on
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tag_close_mouse_on"); }
        }

        internal static System.Drawing.Bitmap tool_magnifier_enlarge_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_magnifier_enlarge_icon"); }
        }

        internal static System.Drawing.Bitmap tool_magnifier_enlarge_icon_disable
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_magnifier_enlarge_icon_disable"); }
        }

        internal static System.Drawing.Bitmap tool_magnifier_narrow_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_magnifier_narrow_icon"); }
        }

        internal static System.Drawing.Bitmap tool_magnifier_narrow_icon_disable
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_magnifier_narrow_icon_disable"); }
        }

        internal static System.Drawing.Bitmap tool_map_before_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_map_before_icon"); }
        }

        internal static System.Drawing.Bitmap tool_map_before_icon_disable
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_map_before_icon_disable"); }
        }

        internal static System.Drawing.Bitmap tool_map_next_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_map_next_icon"); }
        }

        internal static System.Drawing.Bitmap tool_map_next_icon_disable
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tool_map_next_icon_disable"); }
        }
    }
}
