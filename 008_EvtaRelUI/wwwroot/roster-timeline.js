// The worked-time timeline and its list.
export { armFocus, focusRow, height, keep, toDay, dispose } from './roster.js';
const none = () => ({ dispose() { } });
export const attachChart = none, attachList = none;
