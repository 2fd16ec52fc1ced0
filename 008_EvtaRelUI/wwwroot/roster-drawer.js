// Focus and keys in the appointment drawers.
export { walkList } from './roster.js';
const none = () => ({ dispose() { } });
export function holdTab(panel) {
    const key = (e) => {
        if (e.key !== 'Tab') return;
        const items = [...panel.querySelectorAll('button:not([disabled]),input:not([disabled]),select,textarea,[tabindex]:not([tabindex="-1"])')];
        if (!items.length) return;
        if (e.shiftKey && document.activeElement === items[0]) { items[items.length - 1].focus(); e.preventDefault(); }
        else if (!e.shiftKey && document.activeElement === items[items.length - 1]) { items[0].focus(); e.preventDefault(); }
    };
    panel?.addEventListener('keydown', key);
    return { dispose: () => panel?.removeEventListener('keydown', key) };
}
export const holdFocus = holdTab;
export function walkRadios(panel) { return none(); }
export function watchTime(root, self) { return none(); }
export function focusById(id) { document.getElementById(id)?.focus(); }
export function focusCurrent() { document.querySelector('[aria-current="true"]')?.focus(); }
export function focusFirst(root, selector) { root?.querySelector(selector)?.focus(); }
export function landOutside(section) { section?.nextElementSibling?.focus?.(); }
export function scrollToFirst(root, selectors) {
    for (const s of selectors || []) { const el = root?.querySelector(s); if (el) { el.scrollIntoView({ block: 'center' }); return; } }
}
export function toMissing(section) { document.querySelector(`[data-section="${section}"]`)?.scrollIntoView({ block: 'center' }); }
export function dispose() { }
