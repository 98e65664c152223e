create table Rate (Employee char(10) not null, Date date not null, Amount real, primary key (Employee, Date));
insert into Rate values ('ANN', '2026-01-01', 20);
insert into Rate values ('O''NEIL', '2026-01-01', 25);
