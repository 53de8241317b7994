-- Part of the stand-in for Microsoft SQL Server: the T-SQL that the site's SQL uses, for PostgreSQL.
create or replace function isnull(anycompatible, anycompatible) returns anycompatible
    language sql immutable as 'select coalesce($1, $2)';

create or replace function getdate() returns timestamp
    language sql stable as 'select localtimestamp(3)';

-- string + string
create or replace function tsql_concat(text, text) returns text
    language sql immutable as 'select $1 || $2';
drop operator if exists + (text, text);
create operator + (leftarg = text, rightarg = text, function = tsql_concat);
