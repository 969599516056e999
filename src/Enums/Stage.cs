/*
 * Numbers stages in pairs from 2 to 19: each location's versus entry is even, its plain entry the
 * next odd value.
 */
namespace Enums
{
    public enum Stage
    {
        /// <summary>
        /// No member has 0, so a default Stage names no stage.
        /// </summary>
        FranceVersus = 2,
        France = 3,
        JamaicaVersus = 4,
        Jamaica = 5,
        WildWestVersus = 6,
        WildWest = 7,
        NewYorkVersus = 8,
        NewYork = 9,
        JapanVersus = 10,
        Japan = 11,
        MoscowVersus = 12,
        Moscow = 13,
        IrelandVersus = 14,
        Ireland = 15,
        WarsawVersus = 16,
        Warsaw = 17,
        Warsaw2Versus = 18,
        Warsaw2 = 19
    }
}
