// The availability blocks' panel.
export { holdTab, dispose } from './roster-drawer.js';
export function radioGroups(panel) { return { dispose() { } }; }
export function focusAfter(panel, selectors) { for (const s of selectors || []) { const el = panel?.querySelector(s); if (el) { el.focus(); return; } } }
