// A visit's detail panel.
export { holdFocus, dispose } from './roster-drawer.js';
export function landable(pressed) { return !['INPUT', 'TEXTAREA', 'SELECT'].includes(document.activeElement?.tagName); }
export function reveal(section, target) { section?.querySelector(target)?.scrollIntoView({ block: 'nearest' }) ?? section?.scrollIntoView({ block: 'nearest' }); }
