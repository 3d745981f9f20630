/*
 * Declares six image kinds as an enum with fixed integer values 0 through 5.
 */
namespace DiBoxRenderingWrapper
{
    public enum ImageType
    {
        Bone = 0,
        SingleReflection = 1,
        DoubleReflection = 2,
        Inclusions = 3,
        IdealScope = 4,
        Aset = 5,
    }
}
