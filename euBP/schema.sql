CREATE TABLE abrechnung (
    mandant integer NOT NULL,
    personalnummer text NOT NULL,
    name text,
    jahr integer NOT NULL,
    datum date NOT NULL,
    lohnart integer,
    betrag numeric(12, 2)
);
