/*
 * Pairs a raw unsigned camera setting value with a readable label; the shared Auto entry holds
 * value 0 labelled Auto.
 */
namespace Camera
{
    public struct CameraProperty
    {
        public CameraProperty(uint value, string description)
            : this()
        {
            this.Value = value;
            this.Description = description;
        }

        public uint Value { get; set; }

        public string Description { get; set; }

        public static CameraProperty Auto = new CameraProperty(0, "Auto");
    }
}
