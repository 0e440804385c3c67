/*
 * Pairs a name with a SERVER_VER value; OnlineVersionConfig deserializes a list of these.
 */
namespace RENNOTIX.Editor.Services.Online.Implementation
{
    public class Environment
    {
        public string Name { get; set; }
        public SERVER_VER SERVER_VER { get; set; }
    }
}
