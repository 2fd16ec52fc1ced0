// Card grids: how many rows the cards fall into, and watches that keep the grid fitted.
const handle = (off) => ({ dispose: () => off() });
export function rows(board) { return board ? new Set([...board.children].map(c => c.offsetTop)).size : 0; }
export function refit() { }
export function dispose() { }
export function holdSurface(panel) { return handle(() => { }); }
export function watchGrid(board, self) {
    const ro = new ResizeObserver(() => board?.style.setProperty('--cg-rows', rows(board)));
    if (board) ro.observe(board);
    return handle(() => ro.disconnect());
}
export function watchArrange(board, self, columns) {
    board?.style.setProperty('--cg-cols', columns);
    return handle(() => { });
}
