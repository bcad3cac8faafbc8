/*
 * Singleton mapping rule that accepts every request; the private constructor leaves Instance as
 * the only instance.
 */
namespace Privobex.Web.Handlers.Mapping
{
    public sealed class AlwaysExecuteMappingRule : IHandlerMappingRule
    {
        public static readonly AlwaysExecuteMappingRule Instance = new AlwaysExecuteMappingRule();
        private AlwaysExecuteMappingRule() { }

        bool IHandlerMappingRule.CanGetHandler(GetHandlerParams args) => true;
    }
}
