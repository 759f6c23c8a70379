/*
 * Declares an interface exposing only a settable connected flag.
 */
using RensaRo.api_v2;
using Newtonsoft.Json;

namespace RensaRo
{
    public interface ApiV2
    {        
        bool connected { get; set; }
    }
}
