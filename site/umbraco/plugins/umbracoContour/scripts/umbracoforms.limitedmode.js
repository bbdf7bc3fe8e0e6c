// The designer in limited mode (the form is linked to a data source): fields are edited, not added or removed.
window.contourLimited = true;
