Type.registerNamespace('JigsawPuzzleGameControl');

// The game: each piece starts at a random place in the tray and can be dragged only onto its own cell.
JigsawPuzzleGameControl.PuzzleGameAjax = function(element) {
    JigsawPuzzleGameControl.PuzzleGameAjax.initializeBase(this, [element]);
    this._nRows = 0;
    this._nColumns = 0;
    this._enableControl = false;
    this._dropTargets = [];
    this._dragStart = null;
}

JigsawPuzzleGameControl.PuzzleGameAjax.prototype = {
    get_nRows: function() { return this._nRows; },
    set_nRows: function(value) { this._nRows = value; },
    get_nColumns: function() { return this._nColumns; },
    set_nColumns: function(value) { this._nColumns = value; },
    get_enableControl: function() { return this._enableControl; },
    set_enableControl: function(value) { this._enableControl = value; },

    initialize: function() {
        JigsawPuzzleGameControl.PuzzleGameAjax.callBaseMethod(this, 'initialize');
        if (!this._enableControl)
            return;
        var id = this.get_id();
        var tray = $get(id + '_DropPuzzleGameAjaxElement_Container');
        // Pieces are placed relative to the tray, so they move with it when the page's layout changes.
        tray.style.position = 'relative';
        var mouseDownHandler = Function.createDelegate(this, this._onMouseDown);
        for (var row = 0; row < this._nRows; row++) {
            for (var col = 0; col < this._nColumns; col++) {
                var cell = $get(id + '_DropPuzzleGameAjaxElement_' + row + '_' + col);
                var piece = $get(id + '_DragPuzzleGameAjaxElement_' + row + '_' + col);
                // A piece is as large as its cell; its image may not have loaded yet.
                var place = JigsawPuzzleGameControl.Helpers.getRandomLocation(tray, cell.clientWidth, cell.clientHeight);
                Sys.UI.DomElement.setLocation(piece, place.x, place.y);
                $addHandler(piece, 'mousedown', mouseDownHandler);
                var target = new JigsawPuzzleGameControl.PuzzleGameAjaxCell(cell, piece);
                Sys.Preview.UI.DragDropManager.registerDropTarget(target);
                Array.add(this._dropTargets, target);
            }
        }
    },

    dispose: function() {
        for (var i = 0; i < this._dropTargets.length; i++) {
            Sys.Preview.UI.DragDropManager.unregisterDropTarget(this._dropTargets[i]);
            $clearHandlers(this._dropTargets[i].get_piece());
        }
        this._dropTargets = [];
        JigsawPuzzleGameControl.PuzzleGameAjax.callBaseMethod(this, 'dispose');
    },

    _onMouseDown: function(e) {
        e.preventDefault();
        var piece = e.target;
        this._dragStart = { piece: piece, x: piece.offsetLeft, y: piece.offsetTop };
        Sys.Preview.UI.DragDropManager.startDragDrop(this, piece, piece);
    },

    get_dragDataType: function() { return 'PuzzlePiece'; },
    getDragData: function(context) { return context; },
    get_dragMode: function() { return Sys.Preview.UI.DragMode.Move; },

    onDragEnd: function(canceled) {
        if (canceled)
            Sys.UI.DomElement.setLocation(this._dragStart.piece, this._dragStart.x, this._dragStart.y);
    }
}

JigsawPuzzleGameControl.PuzzleGameAjax.registerClass('JigsawPuzzleGameControl.PuzzleGameAjax', Sys.UI.Control,
    Sys.Preview.UI.IDragSource);

// A grid cell, which takes only the piece whose id carries its own row and column.
JigsawPuzzleGameControl.PuzzleGameAjaxCell = function(element, piece) {
    this._element = element;
    this._piece = piece;
}

JigsawPuzzleGameControl.PuzzleGameAjaxCell.prototype = {
    get_piece: function() { return this._piece; },
    get_dropTargetElement: function() { return this._element; },
    canDrop: function(dragMode, dataType, data) { return data === this._piece; },

    // The piece sits in the cell, covering it, and can't be dragged again.
    drop: function(dragMode, dataType, data) {
        this._element.style.position = 'relative';
        this._element.appendChild(data);
        Sys.UI.DomElement.setLocation(data, 0, 0);
        $clearHandlers(data);
    }
}

JigsawPuzzleGameControl.PuzzleGameAjaxCell.registerClass('JigsawPuzzleGameControl.PuzzleGameAjaxCell', null,
    Sys.Preview.UI.IDropTarget);
