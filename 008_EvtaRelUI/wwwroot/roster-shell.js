// Focus inside the roster's shell: menus, slide-outs and lists.
export { walkList, focusIn } from './roster.js';
let opener = null;
// The roster's measure and scroll: [roster width, scroll area width, height left below the roster's top].
// Its size changes are told to .NET (Measured), and Ctrl with the wheel zooms (Zoomed).
export function watch(root, self) {
    const scroller = () => root?.querySelector('.scroll') ?? root;
    const measure = () => {
        const r = root?.getBoundingClientRect();
        return [r?.width ?? 0, scroller()?.clientWidth ?? 0, Math.max(0, window.innerHeight - (r?.top ?? 0))];
    };
    const ro = new ResizeObserver(() => { const [w, s, a] = measure(); self?.invokeMethodAsync('Measured', w, s, a, 0, 0); });
    if (root) ro.observe(root);
    const wheel = (e) => {
        if (!e.ctrlKey) return;
        e.preventDefault();
        const sc = scroller(), grid = root.querySelector('.tg');
        self?.invokeMethodAsync('Zoomed', e.deltaY, e.clientX, e.clientY, sc?.scrollTop ?? 0, sc?.scrollLeft ?? 0,
            grid?.getBoundingClientRect().top ?? 0, 0);
    };
    root?.addEventListener('wheel', wheel, { passive: false });
    // The place last scrolled to, put back after a zoomed render that moved it.
    let place = null;
    const note = () => { const sc = scroller(); place = [sc.scrollTop, sc.scrollLeft]; };
    scroller()?.addEventListener('scroll', note, { passive: true });
    return {
        measure,
        scrollTo(top, left) { scroller()?.scrollTo({ top: top ?? undefined, left: left ?? undefined }); },
        open(width, top) { scroller()?.scrollTo({ top }); },
        keep() { const sc = scroller(); if (place && sc && (sc.scrollTop !== place[0] || sc.scrollLeft !== place[1])) sc.scrollTo({ top: place[0], left: place[1] }); },
        dispose() { ro.disconnect(); root?.removeEventListener('wheel', wheel); scroller()?.removeEventListener('scroll', note); }
    };
}
export function focusBack(trigger, menu) { trigger?.focus(); }
export function noteOpener() { opener = document.activeElement; }
export function returnFocus(keys, away) {
    for (const k of keys || []) { const el = document.querySelector(`[data-key="${CSS.escape(String(k))}"]`); if (el) { el.focus(); return; } }
    opener?.focus();
}
export function focusAfterRemoval(scope, selector, index, fallbacks) {
    const root = document.querySelector(scope) ?? document;
    const items = root.querySelectorAll(selector);
    const el = items[index] ?? items[index - 1];
    if (el) { el.focus(); return 'inside'; }
    for (const f of fallbacks || []) { const x = document.querySelector(f); if (x) { x.focus(); return 'fallback'; } }
    return 'none';
}
export function dispose() { }
