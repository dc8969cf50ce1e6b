// Stand-in for HandyControl: maps the XAML namespace the views use to HandyControl.Controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
