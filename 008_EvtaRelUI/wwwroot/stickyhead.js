// Publishes a sticky head's height as a CSS variable on its root.
export function publishHeight(root, head, variable) {
    const put = () => root?.style.setProperty(variable, (head?.offsetHeight ?? 0) + 'px');
    const ro = new ResizeObserver(put);
    if (head) ro.observe(head);
    put();
    return { dispose: () => ro.disconnect() };
}
export function dispose() { }
