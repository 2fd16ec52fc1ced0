// The roster's side panel.
export { holdTab } from './roster-drawer.js';
// Whether the keyboard has nowhere to be: on the page's body, or on an element no longer in it.
export function focusLost() { const a = document.activeElement; return !a || a === document.body || !a.isConnected; }
export function dispose() { }
