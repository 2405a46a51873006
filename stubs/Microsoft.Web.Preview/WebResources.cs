// Stand-in for ASP.NET Futures' Microsoft.Web.Preview.dll: registers its two scripts as web resources.
using System.Web.UI;

[assembly: WebResource("PreviewScript.js", "text/javascript")]
[assembly: WebResource("PreviewDragDrop.js", "text/javascript")]
