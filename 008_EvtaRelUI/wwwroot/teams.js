// The teams chart: fitted to its stage, and a card centred.
export function fit(stage, inner) {
    if (!stage || !inner) return 1;
    return Math.min(1, stage.clientWidth / Math.max(1, inner.scrollWidth), stage.clientHeight / Math.max(1, inner.scrollHeight));
}
export function centre(card) { card?.scrollIntoView({ block: 'center', inline: 'center' }); }
