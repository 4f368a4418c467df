namespace FENVEVEX
{
    /// <summary>
    /// Broadcasts a button's target to every panel that listens.
    /// </summary>
    public static class UIManager
    {
        public delegate void ButtonHandler(UIButtonType type, object[] args);

        public static event ButtonHandler HashListener;

        /// <summary>
        /// A broadcast with no arguments arrives with null arguments.
        /// </summary>
        public static void MessageHashDistribute(UIButtonType type)
        {
            MessageHashDistribute(type, null);
        }

        public static void MessageHashDistribute(UIButtonType type, object[] args)
        {
            if (HashListener != null)
            {
                HashListener(type, args);
            }
        }
    }
}
