using DorvaDex.Data;

namespace LanviMex.Data
{
    /// <summary>
    /// A fusion result card and the two card IDs it is made from, lower ID first.
    /// </summary>
    public class Fusion : XmlObject
    {
        /// <summary>
        /// Holds the lower source card ID when built by FusionMapper.
        /// </summary>
        public int fuseCard1ID { get; set; }

        public int fuseCard2ID { get; set; }
    }
}
