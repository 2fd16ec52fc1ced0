// A drop zone (DsFileDrop): dropped files go to the file input inside it, as if chosen there.
export function watch(zone) {
    const on = () => zone?.dataset.dropOn === '1';
    const over = (e) => { if (!on() || !e.dataTransfer?.types?.includes('Files')) return; e.preventDefault(); zone.dataset.dropOver = '1'; };
    const leave = () => { delete zone.dataset.dropOver; };
    const drop = (e) => {
        leave();
        if (!on() || !e.dataTransfer?.files?.length) return;
        e.preventDefault();
        const input = zone.querySelector('input[type=file]');
        if (!input || input.disabled) return;
        input.files = e.dataTransfer.files;
        input.dispatchEvent(new Event('change', { bubbles: true }));
    };
    zone?.addEventListener('dragover', over); zone?.addEventListener('dragleave', leave); zone?.addEventListener('drop', drop);
    return { dispose() { zone?.removeEventListener('dragover', over); zone?.removeEventListener('dragleave', leave); zone?.removeEventListener('drop', drop); } };
}
