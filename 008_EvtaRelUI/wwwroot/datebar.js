// A bar of dates that keeps today in view: today is centred now, and again whenever the bar draws it anew.
export function watch(root) {
    let shown = null;
    const centre = () => {
        const today = root?.querySelector('[aria-current="date"]');
        if (today && today !== shown) today.scrollIntoView({ inline: 'center', block: 'nearest' });
        shown = today;
    };
    const redrawn = new MutationObserver(centre);
    if (root) redrawn.observe(root, { childList: true, subtree: true, attributes: true, attributeFilter: ['aria-current'] });
    centre();
    return { dispose: () => redrawn.disconnect() };
}
export function dispose() { }
