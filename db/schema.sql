-- Tables the library reads, in PostgreSQL. Safe to load twice.
SET client_min_messages = warning;
