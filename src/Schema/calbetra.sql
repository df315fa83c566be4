-- CALBETRA's own forms: their tables and the rows of the host's Forms table that define them.
CREATE TABLE IF NOT EXISTS galmeliotransact_sprlpayments (
    sprlpaymentid INTEGER PRIMARY KEY,
    paymentid INTEGER,
    paymentstatus TEXT,
    confirmationno TEXT,
    comments TEXT,
    mopid INTEGER,
    paymentdate TEXT,
    customercode TEXT,
    customername TEXT,
    paymentamount REAL,
    statusid INTEGER,
    referenceid TEXT,
    customerreferencenumber TEXT,
    paymentchecksum TEXT,
    paymentcsk TEXT,
    paymentplaintext TEXT,
    paymentiparameter TEXT,
    enquarychecksum TEXT,
    enquarycsk TEXT,
    enquaryplaintext TEXT,
    enquaryiparameter TEXT,
    installedappid INTEGER,
    paymentstatusid INTEGER,
    paymentmode TEXT,
    referencenumber TEXT,
    corporateid TEXT,
    currencytype TEXT,
    paymentstatuscode TEXT,
    transactiondatetime TEXT,
    transactionid TEXT,
    gatewayversion TEXT,
    gatewaytype TEXT,
    versionguid TEXT,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    tenantid INTEGER
);

CREATE TABLE IF NOT EXISTS galmeliotransact_sprlpaymentitems (
    sprlpaymentitemid INTEGER PRIMARY KEY,
    sprlpaymentid INTEGER,
    invoiceid INTEGER,
    invoiedate TEXT,
    paymentterm TEXT,
    paymentamount REAL,
    installedappid INTEGER,
    statusid INTEGER,
    versionguid TEXT,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    tenantid INTEGER
);

CREATE TABLE IF NOT EXISTS galmeliotransact_sprlsubpayments (
    sprlsubpaymentid INTEGER PRIMARY KEY,
    sprlpaymentid INTEGER,
    paymentamount REAL,
    statusid INTEGER,
    versionguid TEXT,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    tenantid INTEGER
);

CREATE TABLE IF NOT EXISTS sprlcrm_consultantdetails (
    consultantdetailid INTEGER PRIMARY KEY,
    contactid INTEGER,
    consultantid INTEGER,
    statusid INTEGER,
    versionguid TEXT,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    tenantid INTEGER
);

CREATE TABLE IF NOT EXISTS sprlcrm_mappingprimarycontacts (
    mappingcontactid INTEGER PRIMARY KEY,
    primarycontactid INTEGER,
    subcontactid INTEGER,
    tenantid INTEGER,
    versionguid TEXT,
    statusid INTEGER,
    createddate TEXT,
    createdby INTEGER,
    lastupdateddate TEXT,
    lastupdatedby INTEGER,
    latid TEXT,
    lngid TEXT,
    ownerid INTEGER,
    sourceid INTEGER,
    ipaddress TEXT,
    deviceid TEXT,
    installedappid INTEGER
);

CREATE TABLE IF NOT EXISTS sprlcrm_contactdetails (
    contactdetailid INTEGER PRIMARY KEY,
    contactid INTEGER,
    sapcin TEXT,
    versionguid TEXT,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    tenantid INTEGER
);

-- The contact details form reads its key as contactdetailsid.
CREATE VIEW IF NOT EXISTS vw_sprlcrm_contactdetails AS
    SELECT sprlcrm_contactdetails.*, sprlcrm_contactdetails.contactdetailid AS contactdetailsid
    FROM sprlcrm_contactdetails;

INSERT OR IGNORE INTO Forms (Name, DBTableName) VALUES
    ('CALBETRA.Payment', 'galmeliotransact_sprlpayments'),
    ('CALBETRA.PaymentItems', 'galmeliotransact_sprlpaymentitems'),
    ('CALBETRA.SubPayment', 'galmeliotransact_sprlsubpayments'),
    ('CALBETRA.ConsultantDetails', 'sprlcrm_consultantdetails'),
    ('CALBETRA.MappingByPrimaryContact', 'sprlcrm_mappingprimarycontacts'),
    ('CALBETRA.MappingBySubContact', 'sprlcrm_mappingprimarycontacts'),
    ('CALBETRA.CALBETRAContactDetails', 'vw_sprlcrm_contactdetails');

CREATE TABLE IF NOT EXISTS calbetra_claimitemrejectionlog (
    claimitemrejectionlogid INTEGER PRIMARY KEY,
    orderitemid INTEGER,
    actualquantity REAL,
    rejectedquantity REAL,
    statusid INTEGER,
    versionguid TEXT,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    tenantid INTEGER
);
