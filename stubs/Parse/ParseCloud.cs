// Stand-in for the Parse SDK's ParseCloud: the game's server functions, answered in process from the store.
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse.Internal;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return ParseStore.Run(() => ParseConvert.To<T>(CloudFunctions.Call(name, parameters ?? new Dictionary<string, object>())));
        }
    }
}
