// Card grids: how many rows the cards fall into, the grid fitted to its width (MeasureFromGrid), and the
// cards arranged in Edit by keys and pointer (PickFromGrid, PlaceFromGrid, DrawFromGrid).
const handle = (off) => ({ dispose: () => off() });
const columns = 24;
export function rows(board) {
    const grid = board?.querySelector('.dcg-grid') ?? board;
    return grid ? new Set([...grid.querySelectorAll('.dcg-cell')].map(c => c.offsetTop)).size : 0;
}
export function dispose() { }
// How many squares fit across, and the side each then has; nothing to fit in says 0 and 0.
export function watchGrid(board, self) {
    let said = '';
    const measure = () => {
        const width = board.clientWidth, square = +board.dataset.square || +board.dataset.minSquare || 40;
        const fits = Math.min(columns, Math.floor(width / square));
        const fitSquare = fits > 0 ? Math.floor(width / fits) : 0;
        board.style.setProperty('--cg-rows', rows(board));
        if (said === fits + ',' + fitSquare) return;
        said = fits + ',' + fitSquare;
        self.invokeMethodAsync('MeasureFromGrid', fits, fitSquare);
    };
    const ro = new ResizeObserver(measure);
    if (board) ro.observe(board);
    return { refit: measure, dispose: () => ro.disconnect() };
}
// In Edit: Enter or a press picks a card (its settings); the arrows move it a square, Shift and the arrows
// change its shape; a card or its edge dragged moves or reshapes it; a shape drawn on empty squares is drawn.
export function watchArrange(board, self, cols) {
    const grid = () => board.querySelector('.dcg-grid');
    const shown = () => +getComputedStyle(grid()).getPropertyValue('--dcg-cols') || cols;
    const cell = (el) => el?.closest?.('.dcg-cell[data-arrange]');
    const shape = (c) => ({ key: c.dataset.card, x: +c.dataset.x, y: +c.dataset.y, across: +c.dataset.across, down: +c.dataset.down,
        minAcross: +c.dataset.minAcross || 1, minDown: +c.dataset.minDown || 1 });
    const place = (s) => {
        const n = shown();
        s.across = Math.max(s.minAcross, Math.min(n, s.across)); s.down = Math.max(s.minDown, s.down);
        s.x = Math.max(0, Math.min(n - s.across, s.x)); s.y = Math.max(0, s.y);
        self.invokeMethodAsync('PlaceFromGrid', s.key, s.x, s.y, s.across, s.down);
    };
    const key = (e) => {
        const c = cell(e.target);
        if (!c || e.target !== c) return;
        if (e.key === 'Enter' || e.key === ' ') { e.preventDefault(); self.invokeMethodAsync('PickFromGrid', c.dataset.card); return; }
        const d = { ArrowLeft: [-1, 0], ArrowRight: [1, 0], ArrowUp: [0, -1], ArrowDown: [0, 1] }[e.key];
        if (!d) return;
        e.preventDefault();
        const s = shape(c);
        if (e.shiftKey) { s.across += d[0]; s.down += d[1]; } else { s.x += d[0]; s.y += d[1]; }
        place(s);
    };
    // Squares from the grid's top left, by the pointer.
    const square = (e) => {
        const r = grid().getBoundingClientRect(), side = r.width / shown();
        return [Math.floor((e.clientX - r.left) / side), Math.floor((e.clientY - r.top) / side), side];
    };
    let drag = null;
    const down = (e) => {
        if (e.button !== 0 || !board.dataset.editing) return;
        const c = cell(e.target), [x, y] = square(e);
        if (c) drag = { c, s: shape(c), dir: e.target.closest('.dcg-rs')?.dataset.dir ?? '', x, y, px: e.clientX, py: e.clientY, moved: false };
        else if (e.target.closest('.dcg-grid') && grid().dataset.rows) drag = { draw: true, x, y, px: e.clientX, py: e.clientY, moved: false };
        else return;
        document.addEventListener('pointermove', move); document.addEventListener('pointerup', up);
    };
    const ghost = (x, y, across, down) => {
        const g = board.querySelector('.dcg-ghost');
        if (!g) return;
        g.hidden = false;
        g.style.cssText = `--dcg-x:${x};--dcg-y:${y};--dcg-across:${across};--dcg-down:${down}`;
    };
    const target = (e) => {
        const [x, y] = square(e), dx = x - drag.x, dy = y - drag.y;
        if (drag.draw) return { x: Math.min(x, drag.x), y: Math.min(y, drag.y), across: Math.abs(dx) + 1, down: Math.abs(dy) + 1 };
        const s = { ...drag.s };
        if (!drag.dir) { s.x += dx; s.y += dy; }
        if (drag.dir.includes('e')) s.across += dx;
        if (drag.dir.includes('s')) s.down += dy;
        return s;
    };
    const move = (e) => {
        if (!drag.moved && Math.hypot(e.clientX - drag.px, e.clientY - drag.py) < 4) return;
        drag.moved = true;
        const t = target(e);
        ghost(t.x, t.y, t.across, t.down);
    };
    const up = (e) => {
        document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up);
        const d = drag, g = board.querySelector('.dcg-ghost');
        if (g) g.hidden = true;
        if (!d.moved) { if (d.c) self.invokeMethodAsync('PickFromGrid', d.s.key); drag = null; return; }
        const t = target(e);
        drag = null;
        if (d.draw) self.invokeMethodAsync('DrawFromGrid', t.x, t.y, t.across, t.down); else place(t);
    };
    board?.addEventListener('keydown', key);
    board?.addEventListener('pointerdown', down);
    return handle(() => {
        board?.removeEventListener('keydown', key); board?.removeEventListener('pointerdown', down);
        document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up);
    });
}
