/*
 * Enumerates the algorithm identifiers for VCA configurations, backed by int.
 */
namespace Britetec.VidosLite
{
    public enum AlgoID : int
    {
        VcaNone = 0x00000000,
        VcaSODConfig = 0x02000001,
        VcaFlow = 0x00080000,
        VcaIVA = 0x000A0001,
        VcaConfigInfo = 0x04000000,
        VcdOperator = 0x08000000,
        VcaRuleEngine870 = 0x08000111,
        /// <summary>
        /// An alias with the same value as VcaRuleEngine870, so the two names compare equal.
        /// </summary>
        VcdLatestRuleEngine = VcaRuleEngine870, // Redefine this along with VcaRuleEngine870
    }
}
