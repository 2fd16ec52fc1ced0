// Data grids: watches that keep the header, columns and menus in step with the page.
const none = () => ({ dispose() { } });
export const fitColumns = none, keepPlace = none, observeBar = none, observeGrid = none, openSheet = none,
    syncHeader = none, walkRows = none, watchMenu = none, watchMenuKeys = none, watchMore = none, watchPanels = none;
export function isolateGrid(grid, ordinal, tab) { return none(); }
export function revealOn(root) { root?.querySelector('[aria-selected="true"]')?.scrollIntoView({ block: 'nearest' }); }
export function remeasure() { }
export function check() { }
export function dispose() { }
export function gridPlace(root) { return null; }
