/*
 * Lists four external sign-in providers, numbered 0 to 3 in declaration order.
 */
namespace WeldaVio.GarveTec_API
{
    public enum ThirdPartyLoginProvider
    {
        UNIC,
        Google,
        SolleriaFeide,
        SolleriaMicrosoft
    }
}
