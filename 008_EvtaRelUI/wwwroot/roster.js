// The roster's grids: measures, focus and the scroll place.
const focusKeys = new WeakMap();
const rect = (el) => { if (!el) return null; const r = el.getBoundingClientRect(); return { left: r.left, top: r.top, right: r.right, bottom: r.bottom }; };
// Pointer gestures on a roster's day columns: a movable card dragged (or its edge pulled), a span drawn on an
// empty stretch, a click and a right-click there. Positions go to .NET in the units o.at gives, from the
// column's top; the box each move/draw answers is drawn on the column's .rgd-drag ride.
function gestures(root, self, o) {
    let g = null, busy = false, next = null;
    const cols = () => [...root.querySelectorAll(o.col)];
    const colAt = (x) => cols().find(c => { const r = c.getBoundingClientRect(); return x >= r.left && x < r.right; });
    const at = (col, y) => o.at(col, y - col.getBoundingClientRect().top);
    const hide = () => root.querySelectorAll('.rgd-drag[data-on]').forEach(r => { delete r.dataset.on; delete r.dataset.ov; });
    const draw = (col, box) => {
        hide();
        const r = col?.querySelector('.rgd-drag');
        if (!r || !box) return;
        r.dataset.on = '1';
        if (box.over) r.dataset.ov = '1';
        r.style.top = box.top + o.unit; r.style.height = box.height + o.unit;
        const t = r.querySelector('.rgd-dt'); if (t) t.textContent = box.label;
    };
    // One call in flight at a time; the latest position waits for it.
    const ask = (name, args, col) => {
        if (busy) { next = [name, args, col]; return; }
        busy = true;
        self.invokeMethodAsync(name, ...args).then(box => { if (g) draw(col, box); }).catch(() => { })
            .finally(() => { busy = false; const n = next; next = null; if (n && g) ask(...n); });
    };
    const where = (e) => { const col = colAt(e.clientX) ?? g.col; return [col, at(col, e.clientY)]; };
    const move = (e) => {
        if (!g.moving && Math.hypot(e.clientX - g.x, e.clientY - g.y) < 4) return;
        g.moving = true;
        getSelection()?.removeAllRanges();
        const [col, to] = where(e);
        if (g.key) ask('MoveAt', [g.key, g.mode, col.dataset.day, g.from, to, g.col.dataset.day], col);
        else ask('DragAt', [g.col.dataset.day, g.from, to], g.col);
    };
    const up = (e) => {
        document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up);
        const [col, to] = where(e), d = g;
        g = null; next = null; hide();
        if (!d.moving) { if (!d.key && o.clicked) self.invokeMethodAsync('Clicked', d.col.dataset.day, d.from); return; }
        // The click that ends a drag opens nothing.
        const eat = (c) => { c.stopPropagation(); c.preventDefault(); };
        root.addEventListener('click', eat, true);
        setTimeout(() => root.removeEventListener('click', eat, true), 0);
        if (d.key) self.invokeMethodAsync('MoveEnd', d.key, d.mode, col.dataset.day, d.from, to, d.col.dataset.day);
        else self.invokeMethodAsync('DragEnd', d.col.dataset.day, d.from, to);
    };
    const down = (e) => {
        if (e.button !== 0 || g) return;
        const col = e.target.closest?.(o.col), card = e.target.closest?.(o.card);
        if (!col || !root.contains(col)) return;
        if (card) {
            if (card.dataset.mv !== '1') return;
            g = { key: o.key(card), mode: e.target.closest('[data-e]')?.dataset.e ?? 'm' };
        } else if (o.create && !e.target.closest('button,a,input')) g = {};
        else return;
        Object.assign(g, { col, from: at(col, e.clientY), x: e.clientX, y: e.clientY, moving: false });
        document.addEventListener('pointermove', move); document.addEventListener('pointerup', up);
    };
    const menu = (e) => {
        const col = e.target.closest?.(o.col), card = e.target.closest?.(o.card);
        if (!col || !root.contains(col)) return;
        if (card) {
            if (!o.menuOf || card.dataset.menu !== '1') return;
            e.preventDefault();
            self.invokeMethodAsync('MenuOf', o.key(card), e.clientX, e.clientY);
        } else if (!e.target.closest('button,a')) {
            e.preventDefault();
            self.invokeMethodAsync('MenuAt', col.dataset.day, at(col, e.clientY), e.clientX, e.clientY);
        }
    };
    root?.addEventListener('pointerdown', down);
    root?.addEventListener('contextmenu', menu);
    return {
        create(on) { o.create = on; },
        dispose() {
            root?.removeEventListener('pointerdown', down); root?.removeEventListener('contextmenu', menu);
            document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up);
        }
    };
}
// The week grid (MineTimeGrid): pixels from the day column's top; a plain click or a drawn span asks for a new card.
export function watchGrid(root, self, canCreate) {
    return gestures(root, self, { col: '.col[data-day]', card: '.vc[data-key]', key: c => c.dataset.key, at: (col, y) => y, unit: 'px', create: canCreate, clicked: true });
}
// The review's roster strip (ChartRosterStrip): minutes from the column's top, boxes in percent; a card's own menu.
export function watchStrip(scroll, self, columnMinutes, menus) {
    return gestures(scroll, self, { col: '.arv-col[data-day]', card: '.arv-sc[data-k]', key: c => c.dataset.k, at: (col, y) => y / Math.max(1, col.clientHeight) * columnMinutes, unit: '%', create: false, menuOf: menus });
}
// Escape while grouping cards ends the grouping.
export function watchGroupingEscape(root, self) {
    const key = (e) => { if (e.key === 'Escape') self?.invokeMethodAsync('GroupingEscaped'); };
    document.addEventListener('keydown', key);
    return { dispose: () => document.removeEventListener('keydown', key) };
}
// The month: the arrow keys walk its cards.
export function watchMonth(root) {
    const key = (e) => {
        const step = { ArrowRight: 1, ArrowDown: 1, ArrowLeft: -1, ArrowUp: -1 }[e.key];
        const cards = [...root.querySelectorAll('.mc[data-key]')], at = cards.indexOf(document.activeElement);
        if (!step || at < 0) return;
        cards[at + step]?.focus();
        e.preventDefault();
    };
    root?.addEventListener('keydown', key);
    return { dispose: () => root?.removeEventListener('keydown', key) };
}
export function watchWidth(root, self, wideAt) {
    const ro = new ResizeObserver(() => self?.invokeMethodAsync('Wide', (root?.clientWidth ?? 0) >= wideAt));
    if (root) ro.observe(root);
    return { dispose: () => ro.disconnect() };
}
// The arrows walk a list's items; Tab leaves it (Tabbed, where the caller names one).
export function walkList(el, selector, self) {
    const key = (e) => {
        if (e.key === 'Tab' && self) { e.preventDefault(); self.invokeMethodAsync('Tabbed'); return; }
        if (e.key !== 'ArrowDown' && e.key !== 'ArrowUp') return;
        const items = [...el.querySelectorAll(selector)], at = items.indexOf(document.activeElement);
        items[(at + (e.key === 'ArrowDown' ? 1 : -1) + items.length) % items.length]?.focus();
        e.preventDefault();
    };
    el?.addEventListener('keydown', key);
    return {
        focusCurrent: () => { const all = [...(el?.querySelectorAll(selector) ?? [])]; (all.find(i => i.matches('[aria-selected="true"],[data-on="1"]')) ?? all[0])?.focus(); },
        dispose: () => el?.removeEventListener('keydown', key)
    };
}
// The menu's submenu: the arrows walk its rows; ArrowLeft or Escape closes it (SubClosed) with focus back on its row.
export function openSubMenu(el, row, self) {
    const items = () => [...(el?.querySelectorAll('.rgd-mi') ?? [])];
    const key = (e) => {
        const all = items(), at = all.indexOf(document.activeElement);
        if (e.key === 'ArrowDown' || e.key === 'ArrowUp') all[(at + (e.key === 'ArrowDown' ? 1 : -1) + all.length) % all.length]?.focus();
        else if (e.key === 'ArrowLeft' || e.key === 'Escape') { row?.focus(); self?.invokeMethodAsync('SubClosed'); }
        else return;
        e.preventDefault(); e.stopPropagation();
    };
    el?.addEventListener('keydown', key);
    return { focus: () => items()[0]?.focus(), dispose: () => el?.removeEventListener('keydown', key) };
}
export function rectOf(root, key) { return rect(root?.querySelector(`[data-key="${CSS.escape(String(key))}"]`)); }
export function sizeOf(el) { const r = el?.getBoundingClientRect(); return r ? { width: r.width, height: r.height, windowWidth: innerWidth, windowHeight: innerHeight } : null; }
export function focusRoster(root, key) { root?.querySelector(`[data-key="${CSS.escape(String(key))}"]`)?.focus(); }
export function focusIn(el, selector) { el?.querySelector(selector || 'button,[tabindex]')?.focus(); }
export function rememberFocus(el) { focusKeys.set(el, document.activeElement); }
// Focus back on the card by its key, else where it was when the menu opened; to settle, once the page has redrawn.
export function restoreFocus(el, key, settle) {
    const back = focusKeys.get(el);
    const go = () => (key == null ? null : document.querySelector(`[data-key="${CSS.escape(String(key))}"]`) ?? back)?.focus();
    if (settle) setTimeout(go, 50); else go();
}
export function dispose() { }
