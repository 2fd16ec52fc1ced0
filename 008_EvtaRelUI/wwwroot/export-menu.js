// The export menu: which anchors are on screen, and keys inside the menu.
export function visible(anchors) { return (anchors || []).map(a => !!a && a.offsetParent !== null); }
export function watch(anchors, self, round) { return { dispose() { } }; }
export function focusLine(menu, last) {
    const lines = menu?.querySelectorAll('[role="menuitem"],button');
    if (lines?.length) lines[last ? lines.length - 1 : 0].focus();
}
export function dispose() { }
