Type.registerNamespace('JigsawPuzzleGameControl');

JigsawPuzzleGameControl.Helpers = {
    // A random top-left corner, relative to the element, at which a width x height box lies inside it.
    getRandomLocation: function(element, width, height) {
        return new Sys.UI.Point(Math.floor(Math.random() * (element.clientWidth - width + 1)),
            Math.floor(Math.random() * (element.clientHeight - height + 1)));
    }
};
