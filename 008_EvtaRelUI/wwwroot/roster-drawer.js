// Focus and keys in the appointment drawers.
export { walkList } from './roster.js';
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
// In a radio group of buttons (role="radio"), the arrows move to the next or last one and choose it.
export function walkRadios(panel) {
    const key = (e) => {
        const radio = e.target.closest?.('[role="radio"]'), group = radio?.closest('[role="radiogroup"]');
        const step = { ArrowDown: 1, ArrowRight: 1, ArrowUp: -1, ArrowLeft: -1 }[e.key];
        if (!group || !step) return;
        const all = [...group.querySelectorAll('[role="radio"]:not([disabled])')];
        const to = all[(all.indexOf(radio) + step + all.length) % all.length];
        to?.focus(); to?.click();
        e.preventDefault();
    };
    panel?.addEventListener('keydown', key);
    return { dispose: () => panel?.removeEventListener('keydown', key) };
}
// The wheel over a part of the time (data-wh) steps it: up is on, Shift takes bigger steps.
export function watchTime(root, self) {
    const wheel = (e) => {
        const part = e.target.closest?.('[data-wh]');
        if (!part || !e.deltaY) return;
        e.preventDefault();
        self?.invokeMethodAsync('Wheel', part.dataset.wh, e.deltaY < 0 ? 1 : -1, e.shiftKey);
    };
    root?.addEventListener('wheel', wheel, { passive: false });
    return { dispose: () => root?.removeEventListener('wheel', wheel) };
}
export function focusById(id) { document.getElementById(id)?.focus(); }
export function focusCurrent() { document.querySelector('[aria-current="true"]')?.focus(); }
export function focusFirst(root, selector) { root?.querySelector(selector)?.focus(); }
export function landOutside(section) { section?.nextElementSibling?.focus?.(); }
export function scrollToFirst(root, selectors) {
    for (const s of selectors || []) { const el = root?.querySelector(s); if (el) { el.scrollIntoView({ block: 'center' }); return; } }
}
export function toMissing(section) { document.querySelector(`[data-section="${section}"]`)?.scrollIntoView({ block: 'center' }); }
export function dispose() { }
