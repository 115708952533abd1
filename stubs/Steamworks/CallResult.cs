// Stand-in for Steamworks.NET's CallResult<T>: keeps the call it waits for and its handler. Steam is not run here,
// so no call ever completes and the handler is never called.
namespace Steamworks
{
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        APIDispatchDelegate m_Func;
        SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T> { m_Func = func };
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) m_Func = func;
            m_hAPICall = hAPICall;
        }
    }
}
