// A drop zone (DsFileDrop): dropped files, and with paste on files pasted inside it, go to the file input inside it,
// as if chosen there.
export function watch(zone, paste) {
    const on = () => zone?.dataset.dropOn === '1';
    const over = (e) => { if (!on() || !e.dataTransfer?.types?.includes('Files')) return; e.preventDefault(); zone.dataset.dropOver = '1'; };
    const leave = () => { delete zone.dataset.dropOver; };
    const give = (e, files) => {
        if (!on() || !files?.length) return;
        const input = zone.querySelector('input[type=file]');
        if (!input || input.disabled) return;
        e.preventDefault();
        input.files = files;
        input.dispatchEvent(new Event('change', { bubbles: true }));
    };
    const drop = (e) => { leave(); give(e, e.dataTransfer?.files); };
    const pasted = (e) => give(e, e.clipboardData?.files);
    zone?.addEventListener('dragover', over); zone?.addEventListener('dragleave', leave); zone?.addEventListener('drop', drop);
    if (paste) zone?.addEventListener('paste', pasted);
    return { dispose() { zone?.removeEventListener('dragover', over); zone?.removeEventListener('dragleave', leave); zone?.removeEventListener('drop', drop); zone?.removeEventListener('paste', pasted); } };
}
