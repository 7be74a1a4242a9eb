// Lists the rows of each grid of the page: posts to its data-grid-url as an Ajax call and shows the
// rows ({ Data, Total }) as a table, or the error message that comes back.
document.querySelectorAll("[data-grid-url]").forEach(function (grid) {
    var request = new XMLHttpRequest();
    request.open("POST", grid.getAttribute("data-grid-url"));
    request.setRequestHeader("X-Requested-With", "XMLHttpRequest");
    request.onload = function () {
        var body;
        try { body = JSON.parse(request.responseText); } catch (e) { body = {}; }
        grid.textContent = "";
        if (request.status !== 200) {
            var error = grid.appendChild(document.createElement("p"));
            error.className = "grid-error";
            error.textContent = body.message || body.Message || request.status + " " + request.statusText;
            return;
        }
        var rows = body.Data || [], table = grid.appendChild(document.createElement("table"));
        var columns = rows.length ? Object.keys(rows[0]) : [];
        [columns].concat(rows.map(function (row) { return columns.map(function (c) { return row[c]; }); })).forEach(function (cells, i) {
            var line = table.appendChild(document.createElement("tr"));
            cells.forEach(function (cell) {
                line.appendChild(document.createElement(i ? "td" : "th")).textContent = cell !== null && typeof cell === "object" ? JSON.stringify(cell) : cell;
            });
        });
        grid.appendChild(document.createElement("p")).textContent = (body.Total || 0) + " rows";
    };
    request.send();
});
