// A team's lane on the roster.
export function attach(root, self, options) { return { dispose() { } }; }
export function rectOf(key) {
    const r = document.querySelector(`[data-key="${CSS.escape(String(key))}"]`)?.getBoundingClientRect();
    return r ? { left: r.left, top: r.top, right: r.right, bottom: r.bottom } : { left: 0, top: 0, right: 0, bottom: 0 };
}
export function dispose() { }
