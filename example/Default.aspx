<%@ Page Language="C#" %>
<%@ Register Assembly="JigsawPuzzleGameControl" Namespace="JigsawPuzzleGameControl" TagPrefix="jigsaw" %>
<script runat="server">
void Start_Click(object sender, EventArgs e)
{
if (Upload.HasFile)
Puzzle.StartGame(Upload.FileBytes);
}
</script>
<html>
<body>
<form runat="server">
<asp:ScriptManager runat="server" />
<asp:FileUpload ID="Upload" runat="server" />
<asp:Button ID="Start" runat="server" Text="Start" OnClick="Start_Click" />
<jigsaw:PuzzleGameAjax ID="Puzzle" runat="server" NRows="3" NColumns="4" />
</form>
</body>
</html>
