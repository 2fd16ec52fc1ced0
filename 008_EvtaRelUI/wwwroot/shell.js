// The shell's browser side: focus, dialogs, pop-ups, idle and keyboard watches.
const focusable = 'a[href],button:not([disabled]),input:not([disabled]),select:not([disabled]),textarea:not([disabled]),[tabindex]:not([tabindex="-1"])';
const handle = (off) => ({ dispose: () => off() });
const visible = (el) => !!el && el.offsetParent !== null;
const openers = new Map();
let lastOpener = null;

export function dispose() { }

export function focusById(id) { document.getElementById(id)?.focus(); }

export function focusFirst(root, selector) {
    const scope = typeof root === 'string' ? document.querySelector(root) : (root || document);
    scope?.querySelector(selector || focusable)?.focus();
}

export function focusPart(selector) {
    const el = document.querySelector(selector);
    if (!el) return false;
    el.focus();
    return true;
}

export function focusBack(trigger, menu, byEscape) {
    if (trigger && (byEscape || !menu || menu.contains(document.activeElement) || document.activeElement === document.body)) trigger.focus();
}

export function noteOpener(key) {
    lastOpener = document.activeElement;
    if (key) openers.set(key, document.activeElement);
}

export function returnOpener(key, fallbacks) {
    const el = key ? openers.get(key) : lastOpener;
    if (key) openers.delete(key);
    if (el && document.contains(el)) { el.focus(); return; }
    for (const s of fallbacks || []) { const f = document.querySelector(s); if (f) { f.focus(); return; } }
}

export function revealSelected(selector) { document.querySelector(selector)?.scrollIntoView({ block: 'nearest' }); }

export function scrollPageToTop() { window.scrollTo(0, 0); document.querySelector('main')?.scrollTo?.(0, 0); }

export function pressTab(labels, waitMs) {
    return waitFor(() => [...document.querySelectorAll('[role="tab"],button')]
        .find(b => (labels || []).includes(b.textContent.trim())), waitMs).then(b => { if (!b) return false; b.click(); return true; });
}

export function drawn(targets, waitMs) {
    return waitFor(() => (targets || []).every(t => document.querySelector(t)), waitMs).then(Boolean);
}

export function showing(needs) { return (needs || []).map(s => visible(document.querySelector(s))); }

function waitFor(test, waitMs) {
    return new Promise(resolve => {
        const until = Date.now() + (waitMs || 0);
        const tick = () => { const r = test(); if (r || Date.now() >= until) resolve(r); else setTimeout(tick, 50); };
        tick();
    });
}

// Keeps Tab inside a surface and tells it of Escape.
export function holdSurface(panel, self) {
    const key = (e) => {
        if (e.key === 'Escape') { e.stopPropagation(); self?.invokeMethodAsync('CloseFromKey'); return; }
        if (e.key === 'Tab') keepTab(panel, e);
    };
    panel?.addEventListener('keydown', key);
    return handle(() => panel?.removeEventListener('keydown', key));
}

export function trapTab(selector) {
    const key = (e) => { const el = document.querySelector(selector); if (e.key === 'Tab' && el) keepTab(el, e); };
    document.addEventListener('keydown', key);
    return handle(() => document.removeEventListener('keydown', key));
}

function keepTab(panel, e) {
    const items = [...panel.querySelectorAll(focusable)].filter(visible);
    if (!items.length) return;
    const first = items[0], last = items[items.length - 1];
    if (e.shiftKey && document.activeElement === first) { last.focus(); e.preventDefault(); }
    else if (!e.shiftKey && document.activeElement === last) { first.focus(); e.preventDefault(); }
}

// Moves pop-ups to the end of the body, so no clipping parent hides them.
export function liftPopUps(place) {
    if (place) document.body.appendChild(place);
    return handle(() => place?.remove());
}

export function watchPopover(menu, trigger, self) {
    const click = (e) => { if (!menu?.contains(e.target) && !trigger?.contains(e.target)) self?.invokeMethodAsync('Dismiss', 'press'); };
    const key = (e) => { if (e.key === 'Escape') self?.invokeMethodAsync('Dismiss', 'escape'); };
    document.addEventListener('mousedown', click);
    document.addEventListener('keydown', key);
    return handle(() => { document.removeEventListener('mousedown', click); document.removeEventListener('keydown', key); });
}

export function fitCaption(caption) {
    const fit = () => caption?.classList.toggle('ds-cap-tight', caption.scrollWidth > caption.clientWidth);
    const ro = new ResizeObserver(fit);
    if (caption) ro.observe(caption);
    return handle(() => ro.disconnect());
}

// Calls OnWindowFocus each time the window is looked back at.
export function observeFocus(self) {
    const on = () => self?.invokeMethodAsync('OnWindowFocus');
    window.addEventListener('focus', on);
    return handle(() => window.removeEventListener('focus', on));
}

// Calls OnIdle with the idle span once no key, pointer or wheel has moved for the given time, then each second until
// one does; when one moves, with a span of 0, at most once a second; paused, it counts nothing.
export function observeIdle(self, afterMs) {
    let timer, paused = false, since = Date.now(), told = 0;
    const say = () => { self?.invokeMethodAsync('OnIdle', Date.now() - since); timer = setTimeout(say, 1000); };
    const arm = (e) => {
        since = Date.now(); clearTimeout(timer);
        if (paused) return;
        if (e && since - told >= 1000) { told = since; self?.invokeMethodAsync('OnIdle', 0); }
        timer = setTimeout(say, afterMs);
    };
    const events = ['keydown', 'pointerdown', 'pointermove', 'wheel', 'touchstart'];
    events.forEach(n => document.addEventListener(n, arm, { passive: true }));
    arm();
    return {
        pause() { paused = true; clearTimeout(timer); },
        resume() { paused = false; arm(); },
        dispose() { clearTimeout(timer); events.forEach(n => document.removeEventListener(n, arm)); }
    };
}

// The drawer keeps Tab inside it while it is open.
let drawerHold = null;
export function drawerOpened(panel) { drawerHold?.dispose(); drawerHold = holdTab(panel); }
export function drawerClosed() { drawerHold?.dispose(); drawerHold = null; }
function holdTab(panel) {
    const key = (e) => { if (e.key === 'Tab') keepTab(panel, e); };
    panel?.addEventListener('keydown', key);
    return handle(() => panel?.removeEventListener('keydown', key));
}

export function observeShortcuts(self, bindings) {
    const key = (e) => {
        if (!e.key) return;
        const combo = [e.ctrlKey && 'ctrl', e.altKey && 'alt', e.shiftKey && 'shift', e.metaKey && 'meta', e.key.toLowerCase()]
            .filter(Boolean).join('+');
        const b = (bindings || []).find(x => x.combo === combo);
        if (!b || !b.command) return;
        e.preventDefault();
        self?.invokeMethodAsync('OnShortcut', b.command, !!document.querySelector('[aria-modal="true"]'));
    };
    document.addEventListener('keydown', key);
    return handle(() => document.removeEventListener('keydown', key));
}

export function observeWindow(self) {
    const say = () => self?.invokeMethodAsync('OnWindowWidth', window.innerWidth);
    window.addEventListener('resize', say);
    say();
    return handle(() => window.removeEventListener('resize', say));
}

export function paletteOpened() { document.documentElement.classList.add('pal-open'); }
export function paletteClosed() { document.documentElement.classList.remove('pal-open'); }
export function paletteDismissed() { paletteClosed(); }

export function putTimeoutTrace(key, said) { sessionStorage.setItem(key, said); }
export function takeTimeoutTrace(key) { const v = sessionStorage.getItem(key); sessionStorage.removeItem(key); return v; }

export const rail = {
    watch(nav) {
        const say = () => nav?.classList.toggle('rail-scrolls', nav.scrollHeight > nav.clientHeight);
        const ro = new ResizeObserver(say);
        if (nav) ro.observe(nav);
        return handle(() => ro.disconnect());
    },
    // Puts a menu at a point, or beside the entry it opened from, kept inside the window.
    place(menu, x, y, beside) {
        if (!menu) return;
        if (beside) { const r = beside.getBoundingClientRect(); x = r.right; y = r.top; }
        menu.style.position = 'fixed';
        menu.style.left = Math.max(0, Math.min(x, innerWidth - menu.offsetWidth)) + 'px';
        menu.style.top = Math.max(0, Math.min(y, innerHeight - menu.offsetHeight)) + 'px';
    }
};
