// The availability blocks' panel.
export { holdTab, dispose, walkRadios as radioGroups } from './roster-drawer.js';
export function focusAfter(panel, selectors) { for (const s of selectors || []) { const el = panel?.querySelector(s); if (el) { el.focus(); return; } } }
