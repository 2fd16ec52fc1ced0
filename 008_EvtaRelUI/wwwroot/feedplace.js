// Where a reader was in a feed, kept and put back.
export { overflowing, watch, dispose } from './clamp.js';
export function read(root, key) {
    const el = root?.querySelector(`[data-key="${CSS.escape(key)}"]`);
    return el ? el.getBoundingClientRect().top - root.getBoundingClientRect().top : null;
}
export function restore(root, key, position) {
    const el = root?.querySelector(`[data-key="${CSS.escape(key)}"]`);
    if (el) root.scrollTop += el.getBoundingClientRect().top - root.getBoundingClientRect().top - position;
}
