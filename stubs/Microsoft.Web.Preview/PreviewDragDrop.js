// Stand-in for ASP.NET Futures' PreviewDragDrop.js: only the drag-and-drop members that
// JigsawPuzzleGameControl's PuzzleGameAjax.js calls.
Sys.Preview.UI.DragMode = function() {};
Sys.Preview.UI.DragMode.prototype = { Copy: 0, Move: 1 };
Sys.Preview.UI.DragMode.registerEnum('Sys.Preview.UI.DragMode');

Sys.Preview.UI.IDragSource = function() {};
Sys.Preview.UI.IDragSource.prototype = {
    get_dragDataType: Function.emptyMethod,
    getDragData: Function.emptyMethod,
    get_dragMode: Function.emptyMethod,
    onDragEnd: Function.emptyMethod
};
Sys.Preview.UI.IDragSource.registerInterface('Sys.Preview.UI.IDragSource');

Sys.Preview.UI.IDropTarget = function() {};
Sys.Preview.UI.IDropTarget.prototype = {
    get_dropTargetElement: Function.emptyMethod,
    canDrop: Function.emptyMethod,
    drop: Function.emptyMethod
};
Sys.Preview.UI.IDropTarget.registerInterface('Sys.Preview.UI.IDropTarget');

Sys.Preview.UI.DragDropManager = {
    _dropTargets: [],

    registerDropTarget: function(target) {
        Array.add(this._dropTargets, target);
    },

    unregisterDropTarget: function(target) {
        Array.remove(this._dropTargets, target);
    },

    // Called from a mousedown handler: the visual follows the mouse until the button is released.
    startDragDrop: function(dragSource, dragVisual, context) {
        var dragMode = dragSource.get_dragMode();
        var dataType = dragSource.get_dragDataType();
        var data = dragSource.getDragData(context);
        var offsetX = window.event.clientX - dragVisual.offsetLeft;
        var offsetY = window.event.clientY - dragVisual.offsetTop;
        var dropTargets = this._dropTargets;
        var onMouseMove = function(e) {
            Sys.UI.DomElement.setLocation(dragVisual, e.clientX - offsetX, e.clientY - offsetY);
        };
        var onMouseUp = function(e) {
            $removeHandler(document, 'mousemove', onMouseMove);
            $removeHandler(document, 'mouseup', onMouseUp);
            var canceled = true;
            for (var i = 0; i < dropTargets.length && canceled; i++) {
                var bounds = dropTargets[i].get_dropTargetElement().getBoundingClientRect();
                if (e.clientX >= bounds.left && e.clientX < bounds.right && e.clientY >= bounds.top &&
                    e.clientY < bounds.bottom && dropTargets[i].canDrop(dragMode, dataType, data)) {
                    dropTargets[i].drop(dragMode, dataType, data);
                    canceled = false;
                }
            }
            dragSource.onDragEnd(canceled);
        };
        $addHandler(document, 'mousemove', onMouseMove);
        $addHandler(document, 'mouseup', onMouseUp);
    }
};
