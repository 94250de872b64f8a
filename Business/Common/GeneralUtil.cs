namespace Common
{
    public static class GeneralUtil
    {
        public static bool IsNull(object obj)
        {
            return obj == null;
        }
    }
}
