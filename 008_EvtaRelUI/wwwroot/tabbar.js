// Tab bars: measures the tabs so the bar can put those that do not fit under More.
export function observeTabs(root, self) {
    const measure = () => {
        const tabs = [...(root?.querySelectorAll('.ds-tabs-measure .ds-tab') ?? [])];
        const more = root?.querySelector('.ds-tabs-measure .ds-tabs-more-btn');
        if (!root || !tabs.length) return;
        self?.invokeMethodAsync('Fit', tabs.map(t => t.getBoundingClientRect().width), root.clientWidth,
            more?.getBoundingClientRect().width ?? 0, parseFloat(getComputedStyle(root).columnGap) || 0);
    };
    const ro = new ResizeObserver(measure);
    if (root) ro.observe(root);
    return { dispose: () => ro.disconnect(), remeasure: measure };
}
export function focusFirstItem(menu) { menu?.querySelector('[role="menuitem"],button')?.focus(); }
export function focusSelected(root) { root?.querySelector('[aria-selected="true"]')?.focus(); }
export function dispose() { }
