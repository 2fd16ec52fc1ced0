// The grammar mark over a text box: its text, and a proposal applied to it.
export function text(mark) { return mark ? (mark.value ?? mark.textContent) : null; }
export function apply(mark, value, self) {
    if (!mark) return false;
    if ('value' in mark) mark.value = value; else mark.textContent = value;
    mark.dispatchEvent(new Event('input', { bubbles: true }));
    return true;
}
export function attach(mark, name, pop, self) {
    mark?.addEventListener('input', () => self?.invokeMethodAsync('OnBoxEdited'));
    pop?.addEventListener?.('toggle', (e) => self?.invokeMethodAsync('OnPopoverToggled', e.newState === 'open'));
}
export function close(pop) { pop?.hidePopover?.(); }
export function focus(el) { el?.focus(); }
export function focusFirst(pop) { pop?.querySelector('button,[tabindex]')?.focus(); }
