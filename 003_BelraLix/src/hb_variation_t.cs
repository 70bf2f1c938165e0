namespace HB
{
    /// <summary>
    /// One variation-axis setting as HarfBuzz takes it: the axis tag (four ASCII letters packed
    /// big-endian, such as 'wght') and the axis value in design units. Laid out like HarfBuzz's
    /// hb_variation_t, so an array of them is handed to the shaper as it is.
    /// </summary>
    public struct hb_variation_t
    {
        public uint tag;
        public float value;
    }
}
