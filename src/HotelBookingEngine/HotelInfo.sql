-- The static hotel data that HotelStaticData and the Hotelbeds adapter read
CREATE TABLE HotelInfo
(
    GTHotelId INT NOT NULL PRIMARY KEY,
    GTCityId INT NOT NULL,
    HotelName NVARCHAR(200) NULL,
    StarRating NVARCHAR(10) NULL,
    Latitude NVARCHAR(20) NULL,
    Longitude NVARCHAR(20) NULL,
    HotelBeds NVARCHAR(200) NULL -- the Hotelbeds hotel codes, comma separated
);
