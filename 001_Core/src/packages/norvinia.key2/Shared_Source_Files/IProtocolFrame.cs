/*
 * An abstract base with only a protected constructor, so just derived frame types can be created.
 */
namespace Norvinia.Protocol
{
    public abstract class IProtocolFrame
    {
        protected IProtocolFrame()
        {

        }
    }
}
