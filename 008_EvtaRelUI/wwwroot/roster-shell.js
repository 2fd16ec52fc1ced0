// Focus inside the roster's shell: menus, slide-outs and lists.
export { walkList, focusIn } from './roster.js';
let opener = null;
// The roster's measure and scroll: [roster width, scroll area width, height left below the roster's top].
export function watch(root, self) {
    const scroller = () => root?.querySelector('.scroll') ?? root;
    return {
        measure() {
            const r = root?.getBoundingClientRect();
            return [r?.width ?? 0, scroller()?.clientWidth ?? 0, Math.max(0, window.innerHeight - (r?.top ?? 0))];
        },
        scrollTo(top, left) { scroller()?.scrollTo({ top: top ?? undefined, left: left ?? undefined }); },
        open(width, top) { scroller()?.scrollTo({ top }); },
        keep() { },
        dispose() { }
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
export function hold() { return { top: document.scrollingElement.scrollTop }; }
export function restore(held) { if (held) document.scrollingElement.scrollTop = held.top; }
export function refresh() { }
export function reveal(key) { document.querySelector(`[data-key="${CSS.escape(String(key))}"]`)?.scrollIntoView({ block: 'nearest' }); }
export function strip(scroll, lens) { }
export function toDay(day) { document.querySelector(`[data-day="${day}"]`)?.scrollIntoView({ block: 'start' }); }
export function view(day) { toDay(day); }
export function dispose() { }
