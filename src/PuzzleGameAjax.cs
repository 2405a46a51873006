/*
 * Runs a jigsaw puzzle as an ASP.NET script control: it cuts a stored photo into a grid of pieces
 * that are dragged onto drop cells in the browser. StartGame scales uploaded bytes to fit MaxWidth
 * by MaxHeight and keeps the JPEG result in session under a key built from ClientID. RenderControl
 * writes a table with the whole photo, an NRows by NColumns grid of drop cells, and one draggable
 * img per piece, each pointing back to this page with query parameters. OnLoad answers those image
 * requests from the session photo and ends the response before normal page processing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;

[assembly: WebResource("JigsawPuzzleGameControl.Resources.Helpers.js", "text/javascript")]
[assembly: WebResource("JigsawPuzzleGameControl.Resources.PuzzleGameAjax.js", "text/javascript")]

namespace JigsawPuzzleGameControl
{
public class PuzzleGameAjax : System.Web.UI.ScriptControl
{
/// <summary>
/// Row count lives in view state; the default of 5 is written back on the first read.
/// </summary>
public int NRows
{
get
{
if (ViewState["NRows"] == null)
ViewState["NRows"] = 5;
return (int)ViewState["NRows"];
}
set
{
ViewState["NRows"] = value;
}
}

public int NColumns
{
get
{
if (ViewState["NColumns"] == null)
ViewState["NColumns"] = 5;
return (int)ViewState["NColumns"];
}
set
{
ViewState["NColumns"] = value;
}
}

/// <summary>
/// These bounds are read only by StartGame, so changing them afterwards leaves the stored photo as
/// it is.
/// </summary>
public int MaxWidth
{
get
{
if (ViewState["MaxWidth"] == null)
ViewState["MaxWidth"] = 400;
return (int)ViewState["MaxWidth"];
}
set
{
ViewState["MaxWidth"] = value;
}
}

public int MaxHeight
{
get
{
if (ViewState["MaxHeight"] == null)
ViewState["MaxHeight"] = 300;
return (int)ViewState["MaxHeight"];
}
set
{
ViewState["MaxHeight"] = value;
}
}

protected override void OnLoad(EventArgs e)
{
                        
// A request carrying this parameter is an image request, and only the control whose ClientID
// matches writes the image.
if (Page.Request["PuzzleGameAjax"] != null)
{
string requestedClientID = Page.Request["PuzzleGameAjax"];
if (requestedClientID == ClientID)
{
// Discards anything already buffered so the response body holds only the JPEG bytes.
Page.Response.Clear();
if (ImageBytes == null)
{
// No photo in this session (it expired, or StartGame never ran): Not Found, not a server error.
Page.Response.StatusCode = 404;
Page.Response.End();
}
Page.Response.ContentType = "image/jpg";

MemoryStream toImageStream = new MemoryStream((byte[])ImageBytes);

System.Drawing.Image originalImage = System.Drawing.Image.FromStream(toImageStream);
                                        
if(Page.Request["Type"] == "SmallPhoto")
{
// Passing the photo's own size as the bounds gives a ratio of 1, so the stored photo is re-encoded
// at the same size.
WriteResizedImage(Page.Response.OutputStream, originalImage, originalImage.Width, originalImage.Height);
}
else if(Page.Request["Type"] == "PiecePhoto")
{
// These values come from the URLs built in RenderControl; int.Parse throws if one is missing or
// not a number.
int nRow = int.Parse(Page.Request["NRow"]);
int nColumn = int.Parse(Page.Request["NColumn"]);
int nRows = int.Parse(Page.Request["NRows"]);
int nColumns = int.Parse(Page.Request["NColumns"]);

WritePieceImage(Page.Response.OutputStream, originalImage, nRow, nColumn, nRows, nColumns);
}

originalImage.Dispose();
Page.Response.End();
}
}
else
{
base.OnLoad(e);
}
}

/// <summary>
/// Prefixing the key with ClientID gives each control on the page its own photo; null means no game
/// has started.
/// </summary>
private object ImageBytes
{
get
{
return Page.Session[ClientID + "_ImageBytes"];
}
set
{
Page.Session[ClientID + "_ImageBytes"] = value;
}
}

public override void RenderControl(HtmlTextWriter writer)
{
if (!DesignMode && ImageBytes != null)
{
MemoryStream toImageStream = new MemoryStream((byte[])ImageBytes);
System.Drawing.Image originalImage = System.Drawing.Image.FromStream(toImageStream);

// Integer division drops leftover pixels, e.g. a 403 px wide photo in 5 columns gives 80 px cells,
// the same size WritePieceImage cuts.
int colWidth = originalImage.Width / NColumns;
int rowHeight = originalImage.Height / NRows;

writer.Write("<table border=0 cellspacing=0 cellpadding=0>");
writer.Write("<tr>");

writer.Write("<td style='border:1px solid black' rowspan={0} align=center>", NRows);
// The image requests go to this page, after any query string it already has.
string pageUrl = Page.Request.Url.AbsoluteUri + (Page.Request.Url.AbsoluteUri.Contains("?") ? "&" : "?");
string imagePath = String.Format("{0}PuzzleGameAjax={1}&Type=SmallPhoto", pageUrl, ClientID);

writer.Write("<img src='{0}' />", HttpUtility.HtmlAttributeEncode(imagePath));
writer.Write("</td>");

writer.Write("<td>");
writer.Write("<table border=0 cellspacing=0 cellpadding=0>");
for (int rows = 0; rows < NRows; rows++)
{
writer.Write("<tr>");
for (int cols = 0; cols < NColumns; cols++)
{
writer.Write("<td>");
// Each drop cell's id carries its row and column.
writer.Write("<div id='{0}_DropPuzzleGameAjaxElement_{1}_{2}' style='width:{3}px; height:{4}px; border:1px solid black'>",
    ClientID, rows, cols, colWidth, rowHeight);
writer.Write("</div>");
writer.Write("</td>");
}
writer.Write("</tr>");
}
writer.Write("</table>");
writer.Write("</td>");

writer.Write("<td rowspan={0} align=center >", NRows);
writer.Write("<div id='{0}_DropPuzzleGameAjaxElement_Container' style='border:1px solid black; width:300px; height:300px'>", ClientID);
for (int rows = 0; rows < NRows; rows++)
{
for (int cols = 0; cols < NColumns; cols++)
{
imagePath = String.Format("{0}PuzzleGameAjax={1}&Type=PiecePhoto&NRow={2}&NColumn={3}&NRows={4}&NColumns={5}", 
    pageUrl, ClientID, rows, cols, NRows, NColumns);

// Each piece URL carries its row, column and grid size, so the image request can cut the piece
// using only the query string.
writer.Write("<img id='{0}_DragPuzzleGameAjaxElement_{1}_{2}' src='{3}' style='position:absolute; cursor:pointer;'/>", 
    ClientID, rows, cols, HttpUtility.HtmlAttributeEncode(imagePath));                  
}
}
writer.Write("</div>");
writer.Write("</td>");

writer.Write("</table>");
originalImage.Dispose();
}
else
{
writer.Write("<span>");
writer.Write("No Photo");
writer.Write("</span>");
}
base.RenderControl(writer);
}

protected override IEnumerable<ScriptReference> GetScriptReferences()
{
List<ScriptReference> scriptReferences = new List<ScriptReference>();


// The drag-and-drop scripts from Microsoft.Web.Preview are listed before the two embedded scripts.
ScriptReference classReference = new ScriptReference("PreviewScript.js", "Microsoft.Web.Preview");
scriptReferences.Add(classReference);

ScriptReference classPreviewDragDrop = new ScriptReference("PreviewDragDrop.js", "Microsoft.Web.Preview");
scriptReferences.Add(classPreviewDragDrop);

ScriptReference classHelperScripts = new ScriptReference();
classHelperScripts.Path = Page.ClientScript.GetWebResourceUrl(GetType(), "JigsawPuzzleGameControl.Resources.Helpers.js");
scriptReferences.Add(classHelperScripts);

ScriptReference classScriptPuzzleGameAjax = new ScriptReference();
classScriptPuzzleGameAjax.Path = Page.ClientScript.GetWebResourceUrl(GetType(), "JigsawPuzzleGameControl.Resources.PuzzleGameAjax.js");
scriptReferences.Add(classScriptPuzzleGameAjax);

return scriptReferences;
}

protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors()
{
ScriptControlDescriptor descriptor =
    new ScriptControlDescriptor("JigsawPuzzleGameControl.PuzzleGameAjax", this.ClientID);
descriptor.AddProperty("nRows", NRows);
descriptor.AddProperty("nColumns", NColumns);
// The client class receives false here when no photo is in session.
descriptor.AddProperty("enableControl", ImageBytes != null);
yield return descriptor;
}

public void StartGame(byte[] imageBytes)
{
MemoryStream toImageStream = new MemoryStream(imageBytes);

System.Drawing.Image originalImage = System.Drawing.Image.FromStream(toImageStream);

MemoryStream stream = new MemoryStream();
// WriteResizedImage disposes originalImage, so it must not be used after this call.
WriteResizedImage(stream, originalImage, MaxWidth, MaxHeight);
ImageBytes = stream.ToArray();
}

private void WritePieceImage(Stream stream, System.Drawing.Image img, int nRow, int nColumn, int nRows, int nColumns)
{
// For a 400x300 photo in a 5x5 grid, pieces are 80x60, and the piece at row 2, column 3 is copied
// from the source rectangle starting at x=240, y=120.
int singleWidth = img.Width / nColumns;
int singleHeight = img.Height / nRows;

Bitmap pieceImage = new Bitmap(singleWidth, singleHeight);
Graphics g = Graphics.FromImage(pieceImage);
g.DrawImage(img,
    new Rectangle(0, 0, pieceImage.Width, pieceImage.Height),
    new Rectangle(pieceImage.Width * nColumn, pieceImage.Height * nRow, 
        pieceImage.Width, pieceImage.Height),
    GraphicsUnit.Pixel);
pieceImage.Save(stream, ImageFormat.Jpeg);
pieceImage.Dispose();
g.Dispose();

}

private void WriteResizedImage(Stream stream, System.Drawing.Image img, int width, int height)
{
int original_w = img.Width;
int original_h = img.Height;

// Taking the smaller ratio keeps the aspect ratio within both bounds: 800x400 into 400x300 gives
// 0.75 and 0.5, so 0.5 yields 400x200. Smaller photos are enlarged the same way: 200x100 gives 2
// and 3, so 2 yields 400x200.
double ratio_h = (double)height / original_h;
double ratio_w = (double)width / original_w;
double resized_ratio = 1;
if (ratio_h < ratio_w)
resized_ratio = ratio_h;
else
resized_ratio = ratio_w;

// Casting to int truncates, so each side can come out one pixel smaller than the exact product.
int resized_w = (int)(original_w * resized_ratio);
int resized_h = (int)(original_h * resized_ratio);

Bitmap objBitmap = new Bitmap(resized_w, resized_h);
objBitmap.SetResolution(72, 72);

Graphics g = Graphics.FromImage(objBitmap);
g.SmoothingMode = SmoothingMode.AntiAlias;
g.InterpolationMode = InterpolationMode.HighQualityBicubic;
g.PixelOffsetMode = PixelOffsetMode.HighQuality;
g.DrawImage(img, new Rectangle(0, 0, resized_w, resized_h), 0, 0, 
    original_w, original_h, GraphicsUnit.Pixel);
objBitmap.Save(stream, ImageFormat.Jpeg);
// The source image is disposed here, which ends its use for the caller as well.
img.Dispose();
objBitmap.Dispose();
g.Dispose();
}
}
}
