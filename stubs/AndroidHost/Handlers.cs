// Stand-in for Android's native views: handlers whose platform object is a plain object, so that
// the app's Application, Window and pages are attached as the platform would attach them, and the
// named font sizes that Android's text views give.
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace AndroidHost;

public class StandInElementHandler : ElementHandler<IElement, object>
{
    public StandInElementHandler(Action quit)
        : base(ElementHandler.ElementMapper, new CommandMapper<IElement, StandInElementHandler>
        {
            // Application.Quit() sends this command.
            ["Terminate"] = (handler, element, args) => quit(),
        })
    {
    }

    protected override object CreatePlatformElement() => new object();
}

public class StandInViewHandler : ViewHandler<IView, object>
{
    public StandInViewHandler() : base(ViewHandler.ViewMapper)
    {
    }

    protected override object CreatePlatformView() => new object();
}

public class StandInFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Title => 24,
        NamedSize.Caption => 12,
        NamedSize.Header => 96,
        _ => 16,
    };
}
