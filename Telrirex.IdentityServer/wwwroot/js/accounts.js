// Accounts page: users and groups grids, search, add, update and delete, through the JSON actions
// of AccountsController. Plain DOM code; the page's security headers allow only scripts from here.
(function () {
    var base = document.body.getAttribute('data-base');
    var status = document.getElementById('status');

    function post(action, body) {
        return fetch(base + action, {
            method: 'POST',
            headers: { 'Content-Type': 'application/json' },
            body: JSON.stringify(body === undefined ? {} : body)
        }).then(function (response) {
            if (!response.ok) throw new Error(action + ': ' + response.status);
            return response.text().then(function (text) { return text ? JSON.parse(text) : null; });
        }).catch(function (error) { status.textContent = error.message; throw error; });
    }

    function cell(row, content) {
        var td = document.createElement('td');
        if (content instanceof Node) td.appendChild(content); else td.textContent = content == null ? '' : content;
        row.appendChild(td);
        return td;
    }

    function button(text, onClick) {
        var b = document.createElement('button');
        b.type = 'button';
        b.textContent = text;
        b.onclick = onClick;
        return b;
    }

    function checkbox(checked) {
        var c = document.createElement('input');
        c.type = 'checkbox';
        c.checked = checked;
        return c;
    }

    function loadUsers() {
        return post('UsersGrid', { Skip: 0, Take: 1000 }).then(function (result) {
            var body = document.querySelector('#users tbody');
            body.innerHTML = '';
            result.data.forEach(function (user) {
                var row = body.insertRow();
                cell(row, user.fullName);
                cell(row, user.username);
                cell(row, user.emailAddress);
                cell(row, user.office365EmailAddress);
                var admin = cell(row, checkbox(user.isAdmin)).firstChild;
                var actions = cell(row, button('Save', function () {
                    user.isAdmin = admin.checked;
                    post('UpdateUserDetails', user).then(loadUsers);
                }));
                actions.appendChild(button('Delete', function () { post('DeleteUsers', [user]).then(loadUsers); }));
            });
        });
    }

    function loadGroups() {
        return post('GroupsGrid', { Skip: 0, Take: 1000 }).then(function (result) {
            var body = document.querySelector('#groups tbody');
            body.innerHTML = '';
            result.data.forEach(function (group) {
                var row = body.insertRow();
                cell(row, group.name);
                var admin = cell(row, checkbox(group.isAdmin)).firstChild;
                var actions = cell(row, button('Save', function () {
                    group.isAdmin = admin.checked;
                    post('UpdateGroupDetails', group).then(loadGroups);
                }));
                actions.appendChild(button('Delete', function () { post('DeleteGroups', [group]).then(loadGroups); }));
            });
        });
    }

    // Search results each get an Add button that provisions that one user or group.
    function search(formId, action, listId, toAddKey, saveAction, reload) {
        document.getElementById(formId).onsubmit = function (event) {
            event.preventDefault();
            var body = { Query: this.elements.query.value };
            body[toAddKey] = [];
            post(action, body).then(function (items) {
                var list = document.getElementById(listId);
                list.innerHTML = '';
                items.forEach(function (item) {
                    var li = document.createElement('li');
                    li.textContent = item.name + ' ';
                    li.appendChild(button('Add', function () { post(saveAction, [item.data]).then(reload); }));
                    list.appendChild(li);
                });
            });
        };
    }

    search('searchUsers', 'SearchUsers', 'userResults', 'UsersToAdd', 'SaveUsersToAdd', loadUsers);
    search('searchGroups', 'SearchGroups', 'groupResults', 'GroupsToAdd', 'SaveGroupsToAdd', loadGroups);
    loadUsers();
    loadGroups();

    // Keeps the server session alive while the page is open.
    var minutes = parseInt(document.body.getAttribute('data-session-minutes'), 10) || 20;
    setInterval(function () { fetch(base + 'TouchUserSession'); }, minutes * 30000);
})();
