// Stand-in for ASP.NET Futures' PreviewScript.js: only the namespace that PreviewDragDrop.js fills.
Type.registerNamespace('Sys.Preview.UI');
