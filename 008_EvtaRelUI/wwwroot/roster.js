// The roster's grids: measures, focus and the scroll place.
const none = () => ({ dispose() { } });
const focusKeys = new WeakMap();
const rect = (el) => { if (!el) return null; const r = el.getBoundingClientRect(); return { left: r.left, top: r.top, right: r.right, bottom: r.bottom }; };
export const watchGrid = none, watchGroupingEscape = none, watchMonth = none, watchStrip = none, attachList = none, attachRail = none;
export function watchWidth(root, self, wideAt) {
    const ro = new ResizeObserver(() => self?.invokeMethodAsync('Wide', (root?.clientWidth ?? 0) >= wideAt));
    if (root) ro.observe(root);
    return { dispose: () => ro.disconnect() };
}
export function walkList(el, selector, self) {
    const key = (e) => {
        if (e.key !== 'ArrowDown' && e.key !== 'ArrowUp') return;
        const items = [...el.querySelectorAll(selector)], at = items.indexOf(document.activeElement);
        items[(at + (e.key === 'ArrowDown' ? 1 : -1) + items.length) % items.length]?.focus();
        e.preventDefault();
    };
    el?.addEventListener('keydown', key);
    return { dispose: () => el?.removeEventListener('keydown', key) };
}
export function openSubMenu(el, row, self) { return none(); }
export function rectOf(root, key) { return rect(root?.querySelector(`[data-key="${CSS.escape(String(key))}"]`)); }
export function sizeOf(el) { const r = el?.getBoundingClientRect(); return r ? { width: r.width, height: r.height, windowWidth: innerWidth, windowHeight: innerHeight } : null; }
export function focusRoster(root, key) { root?.querySelector(`[data-key="${CSS.escape(String(key))}"]`)?.focus(); }
export function focus() { document.querySelector('.rgd-mi')?.focus(); }
export function focusIn(el) { el?.querySelector('button,[tabindex]')?.focus(); }
export function focusRow(key) { document.querySelector(`[data-key="${CSS.escape(String(key))}"]`)?.focus(); }
export function rememberFocus(el) { focusKeys.set(el, document.activeElement); }
export function restoreFocus(el, key) { (document.querySelector(`[data-key="${CSS.escape(String(key))}"]`) ?? focusKeys.get(el))?.focus(); }
export function armFocus() { }
export function create(on) { }
export function height() { return document.querySelector('.rtl-list')?.clientHeight ?? innerHeight; }
export function keep(top) { }
export function toDay(day) { document.querySelector(`[data-day="${day}"]`)?.scrollIntoView({ block: 'start' }); }
export function dispose() { }
