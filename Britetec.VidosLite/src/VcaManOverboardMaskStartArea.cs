/*
 * Reuses the polygon-based mask decoding unchanged for a start region, adding no fields or
 * behaviour.
 */
namespace Britetec.VidosLite
{
    public class VcaManOverboardMaskStartArea : VcaSensitivityMaskPolygonBased
    {
        // Start Region is a VcaSensitivityMaskPolygonBased
        public VcaManOverboardMaskStartArea(VcaConfigTag tag)
            : base(tag)
        {
        }
    }
}
