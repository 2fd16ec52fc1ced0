// A panel that can be dragged by its head; where it was left is kept under a key.
export function movable(panel, headSelector, spotKey) {
    const head = panel?.querySelector(headSelector) ?? panel;
    if (spotKey) { const at = JSON.parse(localStorage.getItem(spotKey) || 'null'); if (at) place(panel, at.x, at.y); }
    let from = null;
    const down = (e) => { from = { x: e.clientX - panel.offsetLeft, y: e.clientY - panel.offsetTop }; head.setPointerCapture?.(e.pointerId); };
    const move = (e) => { if (from) place(panel, e.clientX - from.x, e.clientY - from.y); };
    const up = () => { if (from && spotKey) localStorage.setItem(spotKey, JSON.stringify({ x: panel.offsetLeft, y: panel.offsetTop })); from = null; };
    head?.addEventListener('pointerdown', down); head?.addEventListener('pointermove', move); head?.addEventListener('pointerup', up);
    return { dispose() { head?.removeEventListener('pointerdown', down); head?.removeEventListener('pointermove', move); head?.removeEventListener('pointerup', up); } };
}
function place(panel, x, y) { panel.style.position = 'fixed'; panel.style.left = x + 'px'; panel.style.top = y + 'px'; }
export function dispose() { }
