// A house's cover grid.
export function watchCover(root, self) { return { dispose() { } }; }
export function dispose() { }
