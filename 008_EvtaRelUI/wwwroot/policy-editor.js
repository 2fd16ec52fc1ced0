// The policy editor's fields.
export { wrapSelection } from './caret.js';
export function attach(root, self) { return { dispose() { } }; }
export function focusAt(el, place) { if (!el) return; el.focus(); if (el.setSelectionRange) el.setSelectionRange(place, place); }
export function dispose() { }
