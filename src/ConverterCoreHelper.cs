/*
 * Hands out one shared SulsimConverterCore, creating it on the first call and returning that same
 * instance on later calls.
 */
using SulsimConverterCoreNamespace;

namespace SulsimConverterGUI
{
    internal static class ConverterCoreHelper
    {
        private static ISulsimConverterCore _converterCore;

        public static ISulsimConverterCore GetConverterCore()
        {
            if (_converterCore == null)
                _converterCore = new SulsimConverterCore();

            return _converterCore;
        }
    }
}
