/*
 * Enumerates light kinds as integer codes 0 to 2, with Unknown as -1.
 */
namespace NativeWrapper
{
    public enum Light {
        DOME = 2,
        DF=1,
        ASET=0,
        Unknown=-1,
    }

}
