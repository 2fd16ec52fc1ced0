// A bar of dates that keeps today in view.
export function watch(root) {
    root?.querySelector('[aria-current="date"]')?.scrollIntoView({ inline: 'center', block: 'nearest' });
    return { dispose() { } };
}
export function dispose() { }
