// A team's lanes on the roster: a span drawn along an empty lane (Drag, Drop, or Press for a plain press), a
// movable bar dragged or its edge pulled (MoveDrag, MoveDrop), a right-click on a lane (Menu), Escape to give a
// gesture up (Cancel, MoveCancel); places are shares of the lane's day from its left edge.
const rect = (el) => { const r = el?.getBoundingClientRect(); return r ? { left: r.left, top: r.top, right: r.right, bottom: r.bottom } : { left: 0, top: 0, right: 0, bottom: 0 }; };
export function attach(root, self, options) {
    let g = null;
    const lanes = () => [...root.querySelectorAll('[data-lane]')];
    const laneAt = (e) => lanes().find(l => { const r = l.getBoundingClientRect(); return e.clientX >= r.left && e.clientX < r.right && e.clientY >= r.top && e.clientY < r.bottom; });
    const share = (lane, x) => { const r = lane.getBoundingClientRect(); return Math.min(1, Math.max(0, (x - r.left) / r.width)); };
    const now = (e) => { const lane = laneAt(e) ?? g.lane; return [lane.dataset.lane, share(lane, e.clientX)]; };
    const move = (e) => {
        if (!g.moving && Math.abs(e.clientX - g.x) < 4 && Math.abs(e.clientY - g.y) < 4) return;
        g.moving = true;
        const [to, b] = now(e);
        if (g.key) self.invokeMethodAsync('MoveDrag', g.key, g.mode, g.lane.dataset.lane, to, g.a, b);
        else self.invokeMethodAsync('Drag', g.lane.dataset.lane, to, g.a, b);
    };
    const stop = () => { document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up); document.removeEventListener('keydown', key); };
    const up = (e) => {
        stop();
        const d = g, [to, b] = now(e);
        g = null;
        if (!d.moving) { if (!d.key) self.invokeMethodAsync('Press', d.lane.dataset.lane, d.a); return; }
        const eat = (c) => { c.stopPropagation(); c.preventDefault(); };
        root.addEventListener('click', eat, true);
        setTimeout(() => root.removeEventListener('click', eat, true), 0);
        if (d.key) self.invokeMethodAsync('MoveDrop', d.key, d.mode, d.lane.dataset.lane, to, d.a, b);
        else self.invokeMethodAsync('Drop', d.lane.dataset.lane, to, d.a, b);
    };
    const key = (e) => {
        if (e.key !== 'Escape' || !g) return;
        stop();
        self.invokeMethodAsync(g.key ? 'MoveCancel' : 'Cancel');
        g = null;
    };
    const down = (e) => {
        const lane = e.target.closest?.('[data-lane]');
        if (e.button !== 0 || !lane || !root.contains(lane)) return;
        const bar = e.target.closest('[data-key]');
        if (bar) {
            if (bar.dataset.mv !== '1') return;
            g = { key: bar.dataset.key, mode: e.target.closest('[data-e]')?.dataset.e ?? 'm' };
        } else if (lane.dataset.add === '1' && !e.target.closest('button,a')) g = {};
        else return;
        Object.assign(g, { lane, a: share(lane, e.clientX), x: e.clientX, y: e.clientY, moving: false });
        document.addEventListener('pointermove', move); document.addEventListener('pointerup', up); document.addEventListener('keydown', key);
    };
    const menu = (e) => {
        const lane = e.target.closest?.('[data-lane]');
        if (!lane || !root.contains(lane) || e.target.closest('[data-key],button,a')) return;
        e.preventDefault();
        self.invokeMethodAsync('Menu', lane.dataset.lane, share(lane, e.clientX), e.clientX, e.clientY);
    };
    root?.addEventListener('pointerdown', down);
    root?.addEventListener('contextmenu', menu);
    return {
        rectOf: (key) => rect(root?.querySelector(`[data-key="${CSS.escape(String(key))}"]`)),
        dispose() { stop(); root?.removeEventListener('pointerdown', down); root?.removeEventListener('contextmenu', menu); }
    };
}
export function rectOf(key) { return rect(document.querySelector(`[data-key="${CSS.escape(String(key))}"]`)); }
export function dispose() { }
