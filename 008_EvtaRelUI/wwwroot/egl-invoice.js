// Printing an invoice sheet.
export { prepare, finish } from './plan-export.js';
