using lordaLix.RT;

namespace lordaLix.Forms.Library
{
    /// <summary>
    /// A page that carries its UI context. InputAccessoryManager keys its cached predictions by
    /// PageUIContext and looks navigation targets up by x:Name, so an implementer must also be an
    /// Element.
    /// </summary>
    public interface IPageBase
    {
        UIContext PageUIContext { get; }
    }
}
