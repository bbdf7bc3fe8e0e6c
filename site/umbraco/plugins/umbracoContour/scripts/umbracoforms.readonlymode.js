// The designer in read-only mode (no edit rights, or an archived form): no editing links, no saving.
window.contourReadOnly = true;
window.SaveDesign = function () { alert('This form is read only'); };
