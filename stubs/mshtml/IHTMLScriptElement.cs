// Stand-in for the mshtml interop assembly (the DOM interfaces of Internet Explorer's engine), which is
// Windows-only and served by no package: only the member the program calls.
namespace mshtml
{
    public interface IHTMLScriptElement
    {
        string text { get; set; }
    }
}
