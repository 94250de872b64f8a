namespace Business.Mind
{
    /// <summary>
    /// Strongly typed access to the strings of Resource.resx.
    /// </summary>
    public class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Business.Mind.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// 打印结果提示前的文字
        /// </summary>
        public static string PrintErrorInfoPrefix
        {
            get { return ResourceManager.GetString("PrintErrorInfoPrefix"); }
        }
    }
}
