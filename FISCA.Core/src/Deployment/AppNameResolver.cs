/*
 * Declares an empty resolver class whose only member is a parameterless constructor.
 */
namespace FISCA.Deployment
{
    public class AppNameResolver
    {
        public AppNameResolver()
        {
        }
    }
}
