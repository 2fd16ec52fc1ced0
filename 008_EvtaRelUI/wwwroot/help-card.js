// The help card, movable by its head.
import { movable as move } from './float-panel.js';
export function movable(card) { return move(card, 'header', 'raldalio.help-card'); }
export function dispose() { }
