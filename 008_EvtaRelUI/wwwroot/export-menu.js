// The export menu: which anchors are on screen, and keys inside the menu.
export function visible(anchors) { return (anchors || []).map(a => !!a && a.offsetParent !== null); }
// Which anchors are in view, told to .NET (Shown) as that changes, with the round it was asked in.
export function watch(anchors, self, round) {
    const seen = (anchors || []).map(() => true);
    const io = new IntersectionObserver((entries) => {
        for (const e of entries) seen[anchors.indexOf(e.target)] = e.isIntersecting;
        self?.invokeMethodAsync('Shown', round, seen.slice());
    });
    (anchors || []).forEach(a => a && io.observe(a));
    return { dispose: () => io.disconnect() };
}
export function focusLine(menu, last) {
    const lines = menu?.querySelectorAll('[role="menuitem"],button');
    if (lines?.length) lines[last ? lines.length - 1 : 0].focus();
}
export function dispose() { }
