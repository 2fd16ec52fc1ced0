// The policy editor's fields.
export { wrapSelection } from './caret.js';
// The draft's pieces (textarea[data-id]): Enter splits one at the caret (Split), Backspace at its start joins it
// onto the one before (JoinBack), a paste of several lines is read into pieces (Paste, or PasteWhole outside a
// piece); Shift with the arrows picks pieces (PickStep), Alt with the arrows moves them (MoveStep), Escape unpicks.
export function attach(root, self) {
    const key = (e) => {
        const box = e.target.closest?.('textarea[data-id]');
        if (e.key === 'Escape') { self.invokeMethodAsync('Unpick'); return; }
        if (!box) return;
        const id = box.dataset.id, start = box.selectionStart, end = box.selectionEnd, by = { ArrowUp: -1, ArrowDown: 1 }[e.key];
        if (e.key === 'Enter' && !e.shiftKey) self.invokeMethodAsync('Split', id, box.value, start, end);
        else if (e.key === 'Backspace' && start === 0 && end === 0) self.invokeMethodAsync('JoinBack', id, box.value);
        else if (by && e.altKey) self.invokeMethodAsync('MoveStep', id, by);
        else if (by && e.shiftKey && (by < 0 ? start === 0 : end === box.value.length)) self.invokeMethodAsync('PickStep', id, by);
        else return;
        e.preventDefault();
    };
    const paste = (e) => {
        const text = e.clipboardData?.getData('text/plain') ?? '';
        const box = e.target.closest?.('textarea[data-id]');
        if (box && text.includes('\n')) self.invokeMethodAsync('Paste', box.dataset.id, box.value, box.selectionStart, box.selectionEnd, text);
        else if (!box && !e.target.closest?.('input,textarea,[contenteditable]') && text.trim()) self.invokeMethodAsync('PasteWhole', text);
        else return;
        e.preventDefault();
    };
    root?.addEventListener('keydown', key); root?.addEventListener('paste', paste);
    return { dispose() { root?.removeEventListener('keydown', key); root?.removeEventListener('paste', paste); } };
}
export function focusAt(el, place) { if (!el) return; el.focus(); if (el.setSelectionRange) el.setSelectionRange(place, place); }
export function dispose() { }
