// Data grids: watches that keep the header, columns and menus in step with the page.
const handle = (off) => ({ dispose: () => off() });
const menuItems = (menu) => [...menu.querySelectorAll('[role="menuitem"],.dsg-mi,button:not([disabled])')];
const px = (v) => parseFloat(v) || 0;
// The arrows, Home and End walk a menu's items.
function walkMenu(menu, e) {
    const items = menuItems(menu), at = items.indexOf(document.activeElement);
    const to = { ArrowDown: at + 1, ArrowUp: at - 1, Home: 0, End: items.length - 1 }[e.key];
    if (to === undefined || !items.length) return false;
    items[(to + items.length) % items.length].focus();
    e.preventDefault();
    return true;
}
// A press outside the element or Escape calls back.
function dismissOn(el, outside, escape) {
    const down = (e) => { if (el && !el.contains(e.target)) outside(); };
    const key = (e) => { if (e.key === 'Escape') escape(); };
    document.addEventListener('mousedown', down); document.addEventListener('keydown', key);
    return () => { document.removeEventListener('mousedown', down); document.removeEventListener('keydown', key); };
}

// The filter sheet: a modal dialog; Escape (its cancel) and a press outside it close it through .NET.
export function openSheet(sheet, relay) {
    if (sheet && !sheet.open) sheet.showModal?.();
    const cancel = (e) => { e.preventDefault(); relay.invokeMethodAsync('Close', 'sheet'); };
    const down = (e) => { if (e.target === sheet) relay.invokeMethodAsync('Close', 'sheet'); };
    sheet?.addEventListener('cancel', cancel); sheet?.addEventListener('mousedown', down);
    return handle(() => { sheet?.removeEventListener('cancel', cancel); sheet?.removeEventListener('mousedown', down); if (sheet?.open) sheet.close(); });
}

// The grid's width, told to .NET as it changes.
export function observeGrid(root, relay) {
    const ro = new ResizeObserver(() => relay.invokeMethodAsync('OnGridWidth', Math.round(root.clientWidth)));
    if (root) ro.observe(root);
    return handle(() => ro.disconnect());
}

// Keys inside the grid's pop-up menus.
export function watchMenuKeys(root) {
    const key = (e) => { const menu = e.target.closest?.('[role="menu"]'); if (menu && root.contains(menu)) walkMenu(menu, e); };
    root?.addEventListener('keydown', key);
    return handle(() => root?.removeEventListener('keydown', key));
}

// ArrowDown/ArrowUp move from a row to the next or last one.
export function walkRows(root) {
    const key = (e) => {
        if (e.key !== 'ArrowDown' && e.key !== 'ArrowUp') return;
        const row = e.target.closest?.('.dsg-body [role="row"]');
        if (!row || e.target.closest('input,select,textarea,[role="menu"]')) return;
        const rows = [...root.querySelectorAll('.dsg-body [role="row"]')];
        const next = rows[rows.indexOf(row) + (e.key === 'ArrowDown' ? 1 : -1)];
        const to = next?.matches('[tabindex]') ? next : next?.querySelector('a,button,[tabindex]');
        if (to) { to.focus(); e.preventDefault(); }
    };
    root?.addEventListener('keydown', key);
    return handle(() => root?.removeEventListener('keydown', key));
}

// The header keeps in line with the body: moved with its sideways scroll, and short by its scroll bar.
export function syncHeader(root) {
    const body = () => root.querySelector('.dsg-body'), head = () => root.querySelector('.dsg-hd');
    const sync = () => {
        const b = body(), h = head();
        if (!b || !h) return;
        h.style.transform = b.scrollLeft ? `translateX(${-b.scrollLeft}px)` : '';
        h.style.paddingRight = Math.max(0, b.offsetWidth - b.clientWidth) + 'px';
    };
    root?.addEventListener('scroll', sync, { capture: true, passive: true });
    const ro = new ResizeObserver(sync);
    if (root) ro.observe(root);
    return handle(() => { root?.removeEventListener('scroll', sync, { capture: true }); ro.disconnect(); });
}

// The columns: widths fixed by hand (data-w) written into --dsg-tracks, the columns that do not fit the width
// dropped (Dropped, most dispensable rank first), a resize handle dragged (Sized) or double-clicked to fit
// (Sized 0), and a header dragged onto another (Moved).
export function fitColumns(root, relay) {
    let dropped = '';
    const heads = () => [...root.querySelectorAll('.dsg-hd .dsg-th[data-c]')];
    const least = (th) => +th.dataset.w || (th.querySelector('span')?.offsetWidth ?? 0) + 24;
    const tracksOf = (hd) => {
        // The fallback in the header's own var(--dsg-tracks, ...), split at its top-level spaces.
        const style = hd.getAttribute('style') || '', from = style.indexOf('var(--dsg-tracks,');
        const out = [];
        let depth = 0, cur = '';
        for (const ch of from < 0 ? '' : style.slice(from + 17)) {
            if (ch === ')' && depth === 0) break;
            if (ch === ' ' && depth === 0) { if (cur) out.push(cur); cur = ''; continue; }
            if (ch === '(') depth++; else if (ch === ')') depth--;
            cur += ch;
        }
        if (cur) out.push(cur);
        return out;
    };
    const fit = () => {
        const hd = root.querySelector('.dsg-hd');
        if (!hd) return;
        const lead = root.dataset.lead ? 1 : 0, ths = heads(), tracks = tracksOf(hd);
        if (tracks.length < lead + ths.length) return;
        for (const th of ths) if (th.dataset.w) tracks[lead + +th.dataset.c] = th.dataset.w + 'px';
        // The columns' least widths against the room; the highest rank goes first, never the first column,
        // the sorted one (rank 0) or one added by hand.
        const drop = [];
        if (!root.dataset.nodrop) {
            let need = ths.reduce((s, th) => s + least(th), 0);
            const room = root.clientWidth - (lead ? 26 : 0) - (px(root.dataset.act));
            const order = ths.filter(th => th.dataset.c !== '0' && th.dataset.rank !== '0' && !th.dataset.keep)
                .sort((a, b) => b.dataset.rank - a.dataset.rank);
            for (const th of order) {
                if (need <= room) break;
                need -= least(th);
                drop.push(+th.dataset.c);
                tracks[lead + +th.dataset.c] = '0px';
            }
        }
        // Written only where it changes, so the watch on the grid's own attributes does not go round.
        ths.forEach(th => { const off = drop.includes(+th.dataset.c); if (th.parentElement.hidden !== off) th.parentElement.hidden = off; });
        root.querySelectorAll('.dsg-body [data-c]').forEach(c => { const v = drop.includes(+c.dataset.c) ? 'hidden' : ''; if (c.style.visibility !== v) c.style.visibility = v; });
        if (root.style.getPropertyValue('--dsg-tracks') !== tracks.join(' ')) root.style.setProperty('--dsg-tracks', tracks.join(' '));
        const said = drop.sort((a, b) => a - b).join(',');
        if (said !== dropped) { dropped = said; relay.invokeMethodAsync('Dropped', drop); }
    };
    let sizing = null, moving = null;
    const down = (e) => {
        const rz = e.target.closest?.('.dsg-rz[data-col]'), th = e.target.closest?.('.dsg-th[data-col]');
        if (rz) { const cell = heads().find(h => h.dataset.col === rz.dataset.col); sizing = { key: rz.dataset.col, x: e.clientX, w: cell?.getBoundingClientRect().width ?? 0 }; e.preventDefault(); }
        else if (th && e.button === 0) moving = { key: th.dataset.col, x: e.clientX, on: false };
    };
    const move = (e) => {
        if (sizing) {
            const w = Math.max(40, Math.min(1200, Math.round(sizing.w + e.clientX - sizing.x)));
            const th = heads().find(h => h.dataset.col === sizing.key);
            if (th) { th.dataset.w = w; fit(); }
        } else if (moving && Math.abs(e.clientX - moving.x) > 8) moving.on = true;
    };
    const up = (e) => {
        if (sizing) {
            const w = +heads().find(h => h.dataset.col === sizing.key)?.dataset.w || 0;
            if (w) relay.invokeMethodAsync('Sized', sizing.key, w);
            sizing = null;
        } else if (moving?.on) {
            const onto = document.elementFromPoint(e.clientX, e.clientY)?.closest('.dsg-th[data-col]');
            if (onto && onto.dataset.col !== moving.key && root.contains(onto)) relay.invokeMethodAsync('Moved', moving.key, onto.dataset.col);
            const eat = (c) => { c.stopPropagation(); c.preventDefault(); };
            root.addEventListener('click', eat, true);
            setTimeout(() => root.removeEventListener('click', eat, true), 0);
        }
        moving = null;
    };
    const dbl = (e) => { const rz = e.target.closest?.('.dsg-rz[data-col]'); if (rz) relay.invokeMethodAsync('Sized', rz.dataset.col, 0); };
    const ro = new ResizeObserver(fit), mo = new MutationObserver(() => requestAnimationFrame(fit));
    if (root) { ro.observe(root); mo.observe(root, { childList: true, subtree: true, attributes: true, attributeFilter: ['data-w', 'data-c', 'style'] }); }
    root?.addEventListener('pointerdown', down); document.addEventListener('pointermove', move); document.addEventListener('pointerup', up);
    root?.addEventListener('dblclick', dbl);
    return handle(() => {
        ro.disconnect(); mo.disconnect();
        root?.removeEventListener('pointerdown', down); document.removeEventListener('pointermove', move); document.removeEventListener('pointerup', up);
        root?.removeEventListener('dblclick', dbl);
    });
}

// The bar's own panels (a button with data-panel and its pop-up beside it): a press outside or Escape closes
// the open one through .NET.
export function watchPanels(root, relay) {
    const open = () => root.querySelector('[data-panel][aria-expanded="true"]');
    const close = (escape) => {
        const btn = open();
        if (!btn) return;
        relay.invokeMethodAsync('Close', btn.dataset.panel);
        if (escape) btn.focus();
    };
    const down = (e) => { const btn = open(); if (btn && !btn.parentElement.contains(e.target)) close(false); };
    const key = (e) => { if (e.key === 'Escape') close(true); };
    document.addEventListener('mousedown', down); document.addEventListener('keydown', key);
    return handle(() => { document.removeEventListener('mousedown', down); document.removeEventListener('keydown', key); });
}

// The bar's widths for GridToolbarRules: the room, what one line needs, and the tab strip's measures.
export function observeBar(root, relay) {
    const measure = () => {
        const bar = root.querySelector('.dsg-bar');
        if (!bar) return;
        const between = px(getComputedStyle(bar).columnGap);
        const parts = [...bar.children].filter(c => c.offsetParent !== null || c.getClientRects().length);
        const need = parts.reduce((s, c) => s + c.getBoundingClientRect().width, 0) + between * Math.max(0, parts.length - 1);
        const tabs = [...bar.querySelectorAll('.dsg-smeasure .dks-tab')].map(t => t.getBoundingClientRect().width);
        const measure = bar.querySelector('.dsg-smeasure');
        relay.invokeMethodAsync('Fit', {
            bar: bar.clientWidth, need, twoLines: bar.dataset.lines === '2', strip: bar.clientWidth,
            tabs: measure ? tabs.slice(0, -1) : null, gap: measure ? px(getComputedStyle(measure).columnGap) : 0,
            more: tabs.length ? tabs[tabs.length - 1] : 0, tools: bar.querySelector('.dsg-acts')?.getBoundingClientRect().width ?? 0, between
        });
    };
    const ro = new ResizeObserver(measure);
    if (root) ro.observe(root);
    return { remeasure: measure, dispose: () => ro.disconnect() };
}

// Where the list was scrolled to, kept for the session under the grid's key and put back at the first draw.
export function keepPlace(root, key) {
    const id = 'raldalio.grid.' + key;
    const scroller = () => { for (let el = root; el; el = el.parentElement) if (el.scrollHeight > el.clientHeight && /auto|scroll/.test(getComputedStyle(el).overflowY)) return el; return document.scrollingElement; };
    const at = +sessionStorage.getItem(id);
    if (at) requestAnimationFrame(() => { scroller().scrollTop = at; });
    const save = () => sessionStorage.setItem(id, String(Math.round(scroller().scrollTop)));
    document.addEventListener('scroll', save, { capture: true, passive: true });
    return handle(() => document.removeEventListener('scroll', save, { capture: true }));
}

// The end of the list in sight asks .NET for more (while the list offers more, data-auto).
export function watchMore(root, relay) {
    const near = () => {
        const end = root.querySelector('.dsg-more[data-auto]');
        if (!end) return;
        const r = end.getBoundingClientRect();
        if (r.top < innerHeight + 200 && r.bottom > -200) relay.invokeMethodAsync('Invoke');
    };
    document.addEventListener('scroll', near, { capture: true, passive: true });
    return { check: near, dispose: () => document.removeEventListener('scroll', near, { capture: true }) };
}

// A row's menu: focus on its first item, the arrows walk it; a press outside or Escape closes it through .NET.
export function watchMenu(menu, relay) {
    menuItems(menu ?? document.createElement('div'))[0]?.focus();
    const key = (e) => walkMenu(menu, e);
    menu?.addEventListener('keydown', key);
    const off = dismissOn(menu, () => relay.invokeMethodAsync('Invoke'), () => relay.invokeMethodAsync('Invoke'));
    return handle(() => { off(); menu?.removeEventListener('keydown', key); });
}

// Which grid this is on its page, the page's heading and the tab open, for a popped-out window.
export function gridPlace(root) {
    const text = (el) => el?.textContent.trim() || null;
    return {
        ordinal: Math.max(0, [...document.querySelectorAll('.dsg')].indexOf(root)),
        page: text(document.querySelector('h1')),
        tab: text(document.querySelector('[role="tab"][aria-selected="true"]'))
    };
}

// A grid's own window: the tab it was on opened once, and the grid at its ordinal marked (data-grid-window) with
// the window's grid name on <html>, for the page to show that grid alone.
export function isolateGrid(grid, ordinal, tab) {
    const html = document.documentElement;
    html.dataset.gridWindow = grid;
    let marked = null, tabbed = !tab;
    const mark = () => {
        if (!tabbed) {
            const t = [...document.querySelectorAll('[role="tab"]')].find(b => b.textContent.trim() === tab);
            if (t) { tabbed = true; if (t.getAttribute('aria-selected') !== 'true') t.click(); }
        }
        const g = document.querySelectorAll('.dsg')[ordinal];
        if (!g || g === marked) return;
        marked?.removeAttribute('data-grid-window');
        g.setAttribute('data-grid-window', '1');
        marked = g;
        g.scrollIntoView({ block: 'start' });
    };
    const mo = new MutationObserver(mark);
    mo.observe(document.body, { childList: true, subtree: true });
    mark();
    return handle(() => { mo.disconnect(); delete html.dataset.gridWindow; marked?.removeAttribute('data-grid-window'); });
}
export function revealOn(root) { root?.querySelector('[aria-selected="true"]')?.scrollIntoView({ block: 'nearest' }); }
export function dispose() { }
