// Printing a staff review.
export { prepare, finish, print } from './plan-export.js';
