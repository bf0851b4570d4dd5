namespace Common
{
    /// <summary>
    /// The same log as the global Logger, under the namespace CaroBoard imports.
    /// </summary>
    public static class Logger
    {
        public static void Log(object msg)
        {
            global::Logger.Log(msg);
        }

        public static void Error(object msg)
        {
            global::Logger.Error(msg);
        }
    }
}
