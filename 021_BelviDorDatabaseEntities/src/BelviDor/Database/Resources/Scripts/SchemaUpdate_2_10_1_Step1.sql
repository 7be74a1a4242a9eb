-- First step of schema version 2.10.1; the version row is written by step 2.
SET NOCOUNT ON;
